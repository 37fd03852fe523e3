/*
 * Opens a file with the program the shell associates with it, or shows a file or folder selected
 * in Explorer, each time by starting a separate process. Both methods do nothing on a blank name.
 * When nothing exists at the path, OpenFile gives up, while OpenFileFolder falls back to the
 * nearest existing parent folder.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Fenvalio.Helper;

public class FileHelper
{
    public static void OpenFile(string filename)
    {
        // Check if valid
        if (!string.IsNullOrWhiteSpace(filename))
        {
            // File.Exists is false for directories and for missing paths, so only existing files
            // are opened; anything else is silently ignored.
            if (File.Exists(filename))
            {
                using Process fileopener = new();
                // Shell execution lets the operating system launch the path through its registered
                // association instead of requiring an executable.
                fileopener.StartInfo.UseShellExecute = true;
                fileopener.StartInfo.FileName = filename;
                fileopener.StartInfo.WorkingDirectory = Path.GetDirectoryName(filename);
                fileopener.StartInfo.CreateNoWindow = true;
                fileopener.Start();
            }
        }
    }

    public static void OpenFileFolder(string filename)
    {
        // Check if valid
        if (!string.IsNullOrWhiteSpace(filename))
        {
            // Walks up the path until something exists, e.g. a missing "C:\a\b.txt" becomes
            // "C:\a". The length guard stops at a drive root such as "C:\" (3 characters), where
            // GetDirectoryName would return null.
            while (filename != null && !File.Exists(filename) && !Directory.Exists(filename) && filename.Length > 3)
            {
                // Take folder
                filename = Path.GetDirectoryName(filename);
            }

            if (File.Exists(filename) || Directory.Exists(filename))
            {
                using Process fileopener = new();
                fileopener.StartInfo.UseShellExecute = true;
                fileopener.StartInfo.FileName = "explorer.exe";
                // Explorer's "/select," switch followed by the path opens the parent folder with
                // that item highlighted.
                fileopener.StartInfo.ArgumentList.Add("/select,");
                fileopener.StartInfo.ArgumentList.Add(filename);
                fileopener.StartInfo.WorkingDirectory = Path.GetDirectoryName(filename);
                fileopener.StartInfo.CreateNoWindow = true;
                fileopener.Start();
            }
        }
    }
}
