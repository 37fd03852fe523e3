namespace IndexCommons.Utils;

public class DirectoryHelper
{
    /// <summary>
    /// Returns the total size in bytes of all files, counting subfolders recursively. A folder that
    /// does not exist counts as 0.
    /// </summary>
    public static long GetDirectorySize(string dirPath)
    {
        if(Directory.Exists(dirPath) == false) return 0;
        DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
        long size = 0;
        
        FileInfo[] files = dirInfo.GetFiles();
        foreach (FileInfo file in files)
        {
            // A file deleted while the folder is listed (a Lucene writer merging, say) counts as 0.
            size += file.Exists ? file.Length : 0;
        }
        
        DirectoryInfo[] subDirs = dirInfo.GetDirectories();
        foreach (DirectoryInfo subDir in subDirs)
        {
            size += GetDirectorySize(subDir.FullName);
        }
        
        return size;
    }
}
