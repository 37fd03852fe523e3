/*
 * Opens a file with its associated program through the shell, or opens Explorer with a path
 * selected. OpenFileFolder climbs parent directories until a path exists or it is three characters
 * or shorter, so "C:\a\b\gone.txt" with only "C:\a\b" present selects that folder. Blank or fully
 * missing paths do nothing.
 */
using System.Diagnostics;
using System.IO;

namespace Fenvalio.Helper;

public class FileHelper
{
    public static void OpenFile(string? filename)
    {
        if (string.IsNullOrWhiteSpace(filename)) return;
        if (!File.Exists(filename))
        {
            return;
        }
        // Disposing releases only the Process object; the started program keeps running.
        using (Process p = new())
        {
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.FileName = filename;
            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(filename);
            p.StartInfo.CreateNoWindow = true;
            p.Start();
        }
    }

    public static void OpenFileFolder(string? filename)
    {
        if (string.IsNullOrWhiteSpace(filename)) return;
        while (filename != null && !File.Exists(filename) && !Directory.Exists(filename) && filename.Length > 3)
        {
            filename = Path.GetDirectoryName(filename);
        }
        if (!File.Exists(filename) && !Directory.Exists(filename))
        {
            return;
        }
        using (Process p = new())
        {
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.FileName = "explorer.exe";
            p.StartInfo.ArgumentList.Add("/select,");
            p.StartInfo.ArgumentList.Add(filename);
            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(filename);
            p.StartInfo.CreateNoWindow = true;
            p.Start();
        }
    }
}
