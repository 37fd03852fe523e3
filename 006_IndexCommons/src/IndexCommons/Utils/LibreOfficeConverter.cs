/*
 * Converts a document file to DOCX, XLSX or PPTX bytes by running LibreOffice headless as a child
 * process and reading the file it writes. FindProgram searches for the executable on every call.
 * Convert builds the command line, runs LibreOffice under a lock, waits up to three minutes and
 * always deletes its temporary output folder. All conversions in this process share one user
 * profile folder, named after the process id, which is deleted when the process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IndexCommons.Utils
{
    /// <summary>
    /// Converts documents (OpenDocument and others) to Office Open XML with a headless LibreOffice
    /// (soffice --convert-to). One conversion runs at a time in this process, in a private profile.
    /// </summary>
    public static class LibreOfficeConverter
    {
        /// <summary>
        /// Held from process start until the output has been read, so conversions in this process
        /// run one after another on the shared profile.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// The process id in the folder name keeps two processes from sharing one profile.
        /// </summary>
        private static readonly string Profile = Path.Combine(Path.GetTempPath(), "ic-lo-profile-" + Environment.ProcessId);

        static LibreOfficeConverter()
        {
            // Deletion is best effort; any error, such as the folder never having been created, is
            // ignored.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(Profile, true); } catch { } };
        }

        /// <summary>
        /// Searches the file system each time it is read.
        /// </summary>
        public static bool IsLibreOfficeAvailable => FindProgram() != null;

        public static byte[] ConvertDocumentToDOCX(string file) => Convert(file, "docx");
        public static byte[] ConvertDocumentToXLSX(string file) => Convert(file, "xlsx");
        public static byte[] ConvertDocumentToPPTX(string file) => Convert(file, "pptx");

        /// <summary>soffice (or libreoffice) on PATH, else in the standard install folders.</summary>
        private static string? FindProgram()
        {
            var names = OperatingSystem.IsWindows() ? new[] { "soffice.exe" } : new[] { "soffice", "libreoffice" };
            // PATH entries come before the install folders, so a LibreOffice on PATH takes
            // priority.
            var dirs = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (OperatingSystem.IsWindows())
            {
                foreach (var pf in new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) })
                    if (!string.IsNullOrEmpty(pf)) dirs.Add(Path.Combine(pf, "LibreOffice", "program"));
            }
            else
            {
                dirs.AddRange(new[] { "/usr/bin", "/usr/local/bin", "/usr/lib/libreoffice/program", "/opt/libreoffice/program", "/Applications/LibreOffice.app/Contents/MacOS" });
                // Adds the program folder of each /opt subfolder whose name starts with
                // libreoffice.
                if (Directory.Exists("/opt")) dirs.AddRange(Directory.GetDirectories("/opt", "libreoffice*").Select(d => Path.Combine(d, "program")));
            }
            // Takes the first file that exists, trying folders in list order and names in order
            // within each folder; returns null if none exists.
            return dirs.SelectMany(d => names.Select(n => Path.Combine(d, n))).FirstOrDefault(File.Exists);
        }

        private static byte[] Convert(string file, string target)
        {
            var program = FindProgram() ?? throw new InvalidOperationException("LibreOffice is not installed.");
            // Each call gets a fresh, empty folder, so whatever file appears in it is this
            // conversion's output.
            var output = Directory.CreateTempSubdirectory("ic-lo-").FullName;
            try
            {
                var psi = new ProcessStartInfo(program) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                // UserInstallation must be given as a file URL, which is why the profile path goes
                // through Uri.AbsoluteUri.
                foreach (var a in new[] { "-env:UserInstallation=" + new Uri(Profile).AbsoluteUri, "--headless", "--norestore", "--convert-to", target, "--outdir", output, Path.GetFullPath(file) })
                    psi.ArgumentList.Add(a);
                lock (Gate)
                {
                    using var process = Process.Start(psi)!;
                    // Both streams are read asynchronously before waiting, so the child cannot
                    // block on a full output pipe.
                    var stdout = process.StandardOutput.ReadToEndAsync();
                    var stderr = process.StandardError.ReadToEndAsync();
                    // 180000 ms is three minutes; on timeout the whole process tree is killed.
                    if (!process.WaitForExit(180000))
                    {
                        process.Kill(true);
                        throw new TimeoutException("LibreOffice did not finish converting " + file);
                    }
                    // The output file's name is not known in advance, so the first file in the
                    // folder is taken; if there is none, the exception includes LibreOffice's
                    // captured output.
                    var result = Directory.GetFiles(output).FirstOrDefault()
                        ?? throw new InvalidOperationException("LibreOffice could not convert " + file + ": " + stdout.Result + stderr.Result);
                    return File.ReadAllBytes(result);
                }
            }
            finally
            {
                // Runs after ReadAllBytes has returned, so the bytes are already in memory when
                // the folder is deleted.
                try { Directory.Delete(output, true); } catch { }
            }
        }
    }
}
