/*
 * Caches JSON results in an AICache folder under the index base path, one file per name prefix,
 * AIType and pair of hash strings. GetFilename builds the path that FileExists, DeleteCacheFile
 * and the keyed SaveDataToCache use. GetDataFromCache finds a file by wildcard search on the type
 * and hashes alone, so a caller can read back without knowing the name. Reads and writes retry
 * transient failures with short sleeps. The folder the constructor creates must exist before
 * GetDataFromCache runs, because Directory.GetFiles throws on a missing folder.
 */
namespace IndexCommons.Utils;

public class AICache
{
    public AICache(Models.Settings settings)
    {
        var path = Path.Combine(settings.IndexBasePath, "AICache");
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }
    
    /// <summary>
    /// Only the first 20 characters of fn are kept, so "a_very_long_document_name.pdf" becomes
    /// "a_very_long_document" and the result is "a_very_long_document-{type}-{hash1}-{hash2}.json"
    /// in the cache folder.
    /// </summary>
    public string GetFilename(AIType type, string fn, string hash1, string hash2)
    {
        var settings = Models.Settings.Load();
        var maxFilenamePart = fn.Length > 20 ? fn.Substring(0, 20) : fn;
        var filename = Path.Combine(settings.IndexBasePath, 
            "AICache", $"{maxFilenamePart}-{type}-{hash1}-{hash2}.json");
        return filename;
    }

    /// <summary>
    /// Splitting on '-' must give exactly four parts, so only names whose prefix and hashes hold no
    /// dash parse; others raise ArgumentException, and a type text naming no AIType member makes
    /// Enum.Parse throw.
    /// </summary>
    public (AIType type, string fn, string hash1, string hash2) GetFilenameParts(string filename)
    {
        var name = Path.GetFileNameWithoutExtension(filename);
        var parts = name.Split('-');
        if (parts.Length != 4) throw new ArgumentException("Invalid filename format");
        var type = Enum.Parse<AIType>(parts[1]);
        return (type, parts[0], parts[2], parts[3]);
    }
    
    public bool FileExists(AIType type, string fn, string hash1, string hash2)
    {
        var filename = GetFilename(type, fn, hash1, hash2);
        return File.Exists(filename);
    }
    
    public void DeleteCacheFile(AIType type, string fn, string hash1, string hash2)
    {
        var filename = GetFilename(type, fn, hash1, hash2);
        File.Delete(filename);
    }
    
    public (T? data, string? textinCache) GetDataFromCache<T>(AIType type, string hash1, string hash2)
    {
        // Filename should contain hash1 and hash2, but in a certain pattern.
        // This is complicated if not even a filename is given, thus we search for all filenames
        // with type, hash1 and hash2 and return the first one.
        
        var settings = Models.Settings.Load();
        var path = Path.Combine(settings.IndexBasePath, "AICache");
        // Tries the strictest pattern first, then the type with only hash1, then the type with
        // only hash2; when several files match, whichever GetFiles lists first wins.
        var file = Directory.GetFiles(path, $"*{type}*{hash1}*{hash2}*.json").FirstOrDefault();
        if (file == null)
        {
            file = Directory.GetFiles(path, $"*{type}*{hash1}*.json").FirstOrDefault();
        }
        if (file == null)
        {
            file = Directory.GetFiles(path, $"*{type}*{hash2}*.json").FirstOrDefault();
        }
        if (file != null)
        {
            // A missing file or folder is rethrown at once; any other read or deserialize failure
            // is retried, for up to 11 attempts 200 ms apart, before the last exception is
            // rethrown.
            int retries = 10;
            while(true)
            {
                try
                {
                    var content = File.ReadAllText(file);
                    return (Newtonsoft.Json.JsonConvert.DeserializeObject<T>(content), file);
                }
                catch (DirectoryNotFoundException e)
                {
                    throw e;
                }
                catch (FileNotFoundException e)
                {
                    throw e;
                }
                catch (Exception ex)
                {
                    retries--;
                    if (retries < 0) throw ex;
                    Thread.Sleep(200);
                }                
            }

        }
        // No match at all returns (default, null) instead of throwing.
        return (default, null);
    }
    
    public void SaveDataToCache(AIType type, string fn, string hash1, string hash2, object data)
    {
        var filename = GetFilename(type, fn, hash1, hash2);
        SaveDataToCacheInternal(filename, data);
    }

    public void SaveDataToCache(string filename, object data)
    {
        var settings = Models.Settings.Load();
        // A relative name lands in the AICache folder; Path.Combine returns a rooted filename
        // unchanged.
        var path = Path.Combine(settings.IndexBasePath, "AICache", filename);
        SaveDataToCacheInternal(path, data);
    }

    /// <summary>
    /// Creates the parent folder, serializes with Newtonsoft.Json and overwrites any existing file;
    /// any failure, serialization included, is retried up to 10 more times 230 ms apart, then
    /// rethrown.
    /// </summary>
    private void SaveDataToCacheInternal(string filename, object data)
    {
        var retries = 10;
        while (true)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                File.WriteAllText(filename, json);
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
