/*
 * Keeps raw byte blobs on disk keyed by a hash string. Each blob sits under DocumentCache in four
 * nested one-character folders taken from the hash, and is named by the hash plus this instance's
 * extension, so caches with different extensions share the tree without clashing. Every public
 * method resolves its path through GetFilename, and reads and writes retry failures other than a
 * missing file or folder.
 */
using System;
using System.IO;

namespace IndexCommons.Utils
{
    public class AuxiliaryCache
    {
        private string Extension { get; set; }
        
        public AuxiliaryCache(string extension)
        {
            Extension = extension;
        }

        /// <summary>
        /// For hash "AB12CD" and extension ".crc" the path is DocumentCache/A/B/1/2/AB12CD.crc; a
        /// hash shorter than four characters makes Substring throw.
        /// </summary>
        private string GetFilename(string hash)
        {
            var settings = Models.Settings.Load();
            var filename = Path.Combine(settings.IndexBasePath, "DocumentCache", 
                hash.Substring(0, 1), hash.Substring(1, 1), 
                hash.Substring(2, 1), hash.Substring(3, 1), hash + this.Extension);
            return filename;
        }
        
        public bool FileExists(string hash)
        {
            var filename = GetFilename(hash);
            return File.Exists(filename);
        }
        
        public void DeleteCacheFile(string hash)
        {
            var filename = GetFilename(hash);
            File.Delete(filename);
        }
        
        /// <summary>
        /// An absent entry surfaces as FileNotFoundException or DirectoryNotFoundException; other
        /// errors, such as a sharing conflict, get up to 11 attempts 200 ms apart.
        /// </summary>
        public byte[] GetDataFromCache(string hash)
        {
            var filename = GetFilename(hash);
            int retries = 10;
            while(true)
            {
                try
                {
                    var content = File.ReadAllBytes(filename);
                    return content;
                }
                catch (DirectoryNotFoundException e)
                {
                    throw e;
                }
                catch (FileNotFoundException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    retries--;
                    if (retries < 0) throw e;
                    Thread.Sleep(200);
                }                
            }
        }
        
        /// <summary>
        /// Creates the nested folders on demand and overwrites any existing blob, retrying up to 10
        /// more times 230 ms apart before rethrowing.
        /// </summary>
        public void SaveDataToCache(string hash, byte[] data)
        {
            var filename = GetFilename(hash);
            var retries = 10;
            while (true)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename));
                    File.WriteAllBytes(filename, data);
                }
                catch (Exception e)
                {
                    retries--;
                    if (retries < 0) throw e;
                    Thread.Sleep(230);
                    continue;
                }
                break;
            }
        }
    }
}
