using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IndexCommons.Models;

/// <summary>
/// This class is used to chain stream together and still get the information, which stream is going to be used in the end,
/// even when intermediate streams are disposed. Additionally, it gives easy access to remote files and temporary files.
/// </summary>
public class StreamCascade : IDisposable
{
    #region private properties

    private List<Stream> Streams { get; set; }

    #endregion
    #region public properties

    public Stream Stream
    {
        get; private set;
    }

    #endregion

    /// <summary>
    /// A process-wide list of temporary clones, deleted at process exit if they were not already
    /// removed.
    /// </summary>
    static List<string> OpenFiles { get; set; } = new List<string>();

    static StreamCascade()
    {
        AppDomain.CurrentDomain.ProcessExit += StreamCascadeStaticDestructor;
    }

    /// <summary>
    /// Delete failures are ignored so that one locked file does not stop cleanup of the rest.
    /// </summary>
    static void StreamCascadeStaticDestructor(object sender, EventArgs e)
    {
        foreach (var tempFile in OpenFiles)
        {
            try
            {
                System.IO.File.Delete(tempFile);
            }
            catch
            {
            }
        }
    }

    #region constructor

    public StreamCascade()
    {
        Streams = new List<Stream>();
    }

    public StreamCascade(Stream stream) : this()
    {
        Stream = stream;
        Streams.Add(stream);
    }
    #endregion

    #region public methods

    public void AddStream(Stream stream)
    {
        Streams.Add(stream);
    }

    /// <summary>
    /// Marks which stream is the final result, while still tracking it for disposal.
    /// </summary>
    public void SetResultStream(Stream stream)
    {
        Stream = stream;
        Streams.Add(stream);
    }

    /// <summary>
    /// Copies from the stream's current position into a GUID-named file in the temp folder, keeping
    /// the original extension so type detection still works.
    /// </summary>
    public static string GetFilenameOfTemporaryClone(Stream origstream, string origFilename = "")
    {
        var tempFolder = Path.GetTempPath();
        var tempFilename = Guid.NewGuid().ToString();
        if (!string.IsNullOrWhiteSpace(origFilename))
        {
            tempFilename += Path.GetExtension(origFilename);
        }
        var result = Path.Combine(tempFolder, tempFilename);
        using (FileStream fs = new FileStream(result, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
        {
            origstream.CopyTo(fs);
            origstream.Flush();
            lock (OpenFiles)
            {
                OpenFiles.Add(result);
            }
            fs.Close();
            return result;
        }
    }

    public string GetFilenameOfTemporaryClone()
    {
        return GetFilenameOfTemporaryClone(Stream);
    }

    public string GetFilenameOfTemporaryClone(string origFilename)
    {
        return GetFilenameOfTemporaryClone(Stream, origFilename);
    }

    /// <summary>
    /// Removes the file and takes it off the exit-cleanup list; all errors are swallowed.
    /// </summary>
    public static void DeleteTemporaryClone(string tempFilename)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(tempFilename) && System.IO.File.Exists(tempFilename))
            {
                System.IO.File.Delete(tempFilename);
            }
            lock (OpenFiles)
            {
                if (OpenFiles.Contains(tempFilename))
                { 
                    try 
                    {
                        OpenFiles.Remove(tempFilename);
                    }
                    catch
                    {
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the content of the last stream in the cascade as byte array. While for many cases reading
    /// the content from the stream directly should be better, in case of files on remote storage this method
    /// is easier to use because no time out issues arise.
    /// </summary>
    /// <returns>Content of the last stream in the cascade.</returns>
    public byte[] GetFileContent()
    {
        using (var ms = new MemoryStream())
        {
            Stream.CopyTo(ms);
            ms.Flush();
            return ms.ToArray();
        }
    }
    #endregion

    #region IDisposable



    /// <summary>
    /// Disposes each stream once, in reverse order of adding, so that wrappers are closed before
    /// the streams they wrap.
    /// </summary>
    public void Dispose()
    {
        var streams = Streams.Distinct().Reverse().ToArray();
        foreach (var stream in streams)
        {
            try
            {
                stream.Dispose();
            }
            catch
            {
            }
        }
        Streams.Clear();
        Stream = null;
    }
    #endregion
}
