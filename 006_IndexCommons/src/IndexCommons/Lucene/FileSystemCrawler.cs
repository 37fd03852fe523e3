/*
 * Walks directory trees depth first and returns each accepted file path together with its last
 * write time. CrawlDirectories is a lazy iterator that lists a directory's files before recursing
 * into its subdirectories. CrawlDirectoriesAsList does the same walk eagerly at its top level and
 * hands every subdirectory to the iterator. Directories that cannot be listed are skipped
 * silently, and cancellation is checked before each directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace IndexCommons.Lucene
{
    public class FileSystemCrawler
    {
        public FileSystemCrawler()
        {

        }

        /// <summary>
        /// Ignore entries are compared with whole directory paths, case-insensitively. An entry
        /// therefore matches a subdirectory only in the form the listing produces, which is the
        /// parent path joined with the name; a matching directory's whole subtree is skipped.
        /// useFilename receives each full file path and decides whether it is yielded. Nothing runs
        /// until the caller enumerates.
        /// </summary>
        public IEnumerable<(string path, DateTime lastWriteDateTime)> CrawlDirectories(string[] startDirectories, string[] ignoreDirectories, Func<string, bool> useFilename, CancellationToken token)
        {            
            
            foreach (var directory in startDirectories)
            {
                // Cancellation ends this level's loop. Nested calls check the same token, so the
                // walk stops at the next directory it reaches.
                if (token.IsCancellationRequested)
                {
                    break;
                }
                if (!ignoreDirectories.Contains(directory, StringComparer.InvariantCultureIgnoreCase))
                {
                    IEnumerable<string> files = null;
                    // Any exception while starting the listing leaves files null. The directory's
                    // files are then skipped, but its subdirectories are still tried.
                    try
                    {                        
                        files = Directory.EnumerateFiles(directory);
                        
                    }
                    catch (UnauthorizedAccessException uae)
                    {

                    }
                    catch (DirectoryNotFoundException fne)
                    {

                    }
                    catch (FileNotFoundException fne)
                    {

                    }
                    catch (Exception ex)
                    {
  
                    }

                    if (files != null)
                    {

                        foreach (var file in files)
                        {
                            if (useFilename(file)) yield return (file, File.GetLastWriteTime(file));
                        }
                    }

                    

                    string[] subDirectories = null;
                    try
                    {
                        
                        // ToArray forces the listing to run inside the try, so errors surface here
                        // rather than during the recursive walk.
                        subDirectories = Directory.EnumerateDirectories(directory).ToArray();
                    }
                    catch (UnauthorizedAccessException uae)
                    {

                    }
                    catch (FileNotFoundException fne)
                    {

                    }
                    catch (DirectoryNotFoundException fne)
                    {

                    }
                    catch (Exception ex)
                    {

                    }

                    if (subDirectories != null)
                    {
                        // Each subdirectory's results are yielded in turn, so a directory's own
                        // files always come before everything below it.
                        var subItems = CrawlDirectories(subDirectories, ignoreDirectories, useFilename, token);
                        foreach (var subItem in subItems)
                        {
                            yield return subItem;
                        }
                    }
                    files = null;
                    subDirectories = null;
                }
            }
        }

        /// <summary>
        /// Gives the same paths in the same order as CrawlDirectories, but all at once. A
        /// cancellation seen at this level discards everything gathered and returns an empty list.
        /// Inside the delegated subdirectory walk, cancellation only cuts that walk short.
        /// </summary>
        public List<(string path, DateTime lastWriteDateTime)> CrawlDirectoriesAsList(string[] startDirectories, string[] ignoreDirectories, Func<string, bool> useFilename, CancellationToken token)
        {
            List<(string path, DateTime lastWriteDateTime)> result = new List<(string path, DateTime lastWriteDateTime)>();
            foreach (var directory in startDirectories)
            {
                if (token.IsCancellationRequested)
                {
                    return new List<(string path, DateTime lastWriteDateTime)>();
                }
                if (!ignoreDirectories.Contains(directory, StringComparer.InvariantCultureIgnoreCase))
                {
                    IEnumerable<string> files = null;
                    try
                    {                        
                        files = Directory.EnumerateFiles(directory);

                    }
                    catch (UnauthorizedAccessException uae)
                    {

                    }
                    catch (Exception ex)
                    {

                    }
                    if (files != null)
                    {
                        result.AddRange(files.Where((file) => useFilename(file)).Select(x => (x, File.GetLastWriteTime(x))));
                    }



                    string[] subDirectories = null;
                    try
                    {                        
                        subDirectories = Directory.EnumerateDirectories(directory).ToArray();
                    }
                    catch (UnauthorizedAccessException uae)
                    {

                    }
                    catch (Exception ex)
                    {

                    }
                    if (subDirectories != null)
                    {
                        result.AddRange(CrawlDirectories(subDirectories, ignoreDirectories, useFilename, token));
                    }
                }
            }
            return result;
        }
    }
}
