// Stands in for the suite's own document renderers and format readers: converts with LibreOffice
// (soffice --headless --convert-to), one conversion at a time per process, in a private profile.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Syncfusion.Office
{
    internal static class LibreOffice
    {
        private static readonly object Gate = new object();
        private static readonly string Profile = Path.Combine(Path.GetTempPath(), "sf-lo-profile-" + Environment.ProcessId);

        static LibreOffice()
        {
            AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(Profile, true); } catch { } };
        }

        internal static string FindProgram()
        {
            var names = OperatingSystem.IsWindows() ? new[] { "soffice.exe" } : new[] { "soffice", "libreoffice" };
            var dirs = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (OperatingSystem.IsWindows())
            {
                foreach (var pf in new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) })
                    if (!string.IsNullOrEmpty(pf)) dirs.Add(Path.Combine(pf, "LibreOffice", "program"));
            }
            else
            {
                dirs.AddRange(new[] { "/usr/bin", "/usr/local/bin", "/usr/lib/libreoffice/program", "/opt/libreoffice/program", "/Applications/LibreOffice.app/Contents/MacOS" });
                if (Directory.Exists("/opt")) dirs.AddRange(Directory.GetDirectories("/opt", "libreoffice*").Select(d => Path.Combine(d, "program")));
            }
            return dirs.SelectMany(d => names.Select(n => Path.Combine(d, n))).FirstOrDefault(File.Exists);
        }

        /// <summary>Converts data (a file of type extension) to target ("pdf", "docx", ... optionally with
        /// ":filter:options") and returns the bytes of the result.</summary>
        internal static byte[] Convert(byte[] data, string extension, string target)
        {
            // Conversion needs an installed LibreOffice and throws without one, unlike the suite's
            // own renderers, which need no outside program.
            var program = FindProgram() ?? throw new InvalidOperationException("LibreOffice (soffice) was not found.");
            var dir = Directory.CreateTempSubdirectory("sf-lo-").FullName;
            try
            {
                var input = Path.Combine(dir, "document" + extension);
                File.WriteAllBytes(input, data);
                var output = Path.Combine(dir, "out");
                var psi = new ProcessStartInfo(program) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                foreach (var a in new[] { "-env:UserInstallation=" + new Uri(Profile).AbsoluteUri, "--headless", "--norestore", "--convert-to", target, "--outdir", output, input })
                    psi.ArgumentList.Add(a);
                lock (Gate)
                {
                    using var process = Process.Start(psi);
                    var stdout = process.StandardOutput.ReadToEndAsync();
                    var stderr = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(180000))
                    {
                        process.Kill(true);
                        throw new TimeoutException("LibreOffice did not finish converting in time.");
                    }
                    var file = Directory.Exists(output) ? Directory.GetFiles(output).FirstOrDefault() : null;
                    if (file == null)
                        throw new InvalidOperationException("LibreOffice could not convert the document: " + stdout.Result + stderr.Result);
                    return File.ReadAllBytes(file);
                }
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        internal static byte[] ReadAll(Stream stream)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
