/*
 * Turns file system notifications for a set of folders and all their subfolders into two
 * callbacks, one for added or updated paths and one for removed paths. The constructor starts one
 * FileSystemWatcher per folder, and logs and skips any folder that cannot be watched. Each handler
 * drops paths that ShallBeIgnored rejects and passes the rest, with the token given at
 * construction, to the matching callback. A rename is reported as a delete of the old path
 * followed by an add of the new one. Events arrive on background threads until Dispose stops the
 * watchers.
 */
using Serilog;
using System.Security.Cryptography;

namespace IndexCommons.Utils;

public class FileWatcher : IDisposable
{
    List<FileSystemWatcher> Watcher { get; set; }
    private Action<CancellationToken, string> AddUpdateInfo { get; set; }
    private Action<CancellationToken, string> DeleteFileInfo { get; set; }
    private CancellationToken Token { get; set; }
    private string[] IgnoreFolders { get; set; }
    private Func<string, bool> FileChooser { get; set; }

    /// <summary>
    /// useFilename returns false for paths to skip; the token is only forwarded to the callbacks,
    /// never checked here.
    /// </summary>
    public FileWatcher(string[] directoriesToWatch, string[] ignoreDirectories, Func<string, bool> useFilename, CancellationToken data, Action<CancellationToken, string> addFunction, Action<CancellationToken, string> deleteFunction)
    {
        Watcher = new List<FileSystemWatcher>();
        AddUpdateInfo = addFunction;
        DeleteFileInfo = deleteFunction;
        IgnoreFolders = ignoreDirectories;
        FileChooser = useFilename;
        Token = data;
        
        Log.Debug("DirectoriesToWatch: " + string.Join(", ", directoriesToWatch));
        
        foreach (var oneDirectory in directoriesToWatch)
        {
            try
            {
                FileSystemWatcher directoryWatcher = new FileSystemWatcher(oneDirectory);
                // DirectoryName is included, so folder creations, deletions and renames also reach
                // the callbacks unless useFilename rejects them.
                directoryWatcher.NotifyFilter = NotifyFilters.CreationTime
                                               | NotifyFilters.DirectoryName
                                               | NotifyFilters.FileName
                                               | NotifyFilters.LastWrite
                                               | NotifyFilters.Size;
                directoryWatcher.Changed += OnChanged;
                directoryWatcher.Created += OnCreated;
                directoryWatcher.Deleted += OnDeleted;
                directoryWatcher.Renamed += OnRenamed;
                directoryWatcher.IncludeSubdirectories = true;
                directoryWatcher.EnableRaisingEvents = true;

                Watcher.Add(directoryWatcher);
            }
            catch (Exception ex)
            {
                Log.Error("Directory can not be watched: " + oneDirectory);
                Log.Error("Directory can not be watched, Exception " + ex.ToString());
            }
        }
    }

    #region IDisposable Support
    /// <summary>
    /// Disposing the watchers stops further events; the callbacks themselves are left untouched.
    /// </summary>
    public void Dispose()
    {
        foreach(var oneFileSystemWatcher in Watcher)
        {
            oneFileSystemWatcher.Dispose();
        }
    }
    #endregion

    private bool ShallBeIgnored(string path)
    {
        // Ignore folders match as case-insensitive path prefixes, so "C:\a" also covers "C:\ab"; an
        // empty entry (a special folder this system lacks) ignores nothing.
        if (IgnoreFolders.Any(x => !string.IsNullOrEmpty(x) && path.StartsWith(x, StringComparison.InvariantCultureIgnoreCase))) return true;
        // After the prefix check, the caller's filter decides last: any path it rejects is
        // ignored.
        if (FileChooser.Invoke(path) == false) return true;
        return false;
    }

    private void OnChanged(object sender, FileSystemEventArgs e)
    {
        // Only plain Changed notifications pass here; creations, deletions and renames go through
        // their own handlers.
        if (e.ChangeType != WatcherChangeTypes.Changed)
        {
            return;
        }

        if (ShallBeIgnored(e.FullPath) == false)
        {
            AddUpdateInfo.Invoke(Token, e.FullPath);
        }
    }

    private void OnCreated(object sender, FileSystemEventArgs e)
    {
        if (ShallBeIgnored(e.FullPath) == false)
        {
            AddUpdateInfo.Invoke(Token, e.FullPath);
        }
    }

    private void OnDeleted(object sender, FileSystemEventArgs e)
    {
        if (ShallBeIgnored(e.FullPath) == false)
        {
            DeleteFileInfo.Invoke(Token, e.FullPath);
        }
    }

    /// <summary>
    /// Old and new paths are filtered separately, so a rename into an ignored folder only deletes
    /// and a rename out of one only adds.
    /// </summary>
    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        if (ShallBeIgnored(e.OldFullPath) == false)
        {
            DeleteFileInfo.Invoke(Token, e.OldFullPath);
        }

        if (ShallBeIgnored(e.FullPath) == false)
        {
            AddUpdateInfo.Invoke(Token, e.FullPath);
        }
    }
}
