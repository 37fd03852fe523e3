/*
 * Reads whole files or streams into byte arrays, and copies streams into memory with a size cap.
 */
namespace IndexCommons.Utils;

public class FileReader
{
    public static byte[]? ReadAllBytes(string path)
    {
        try
        {
            byte[] buffer;

            // FileShare.ReadWrite lets this read a file another process still has open for
            // writing; any failure, including a file that shrinks mid-read and hits
            // EndOfStreamException, yields null.
            using (var fs = new FileStream(@path, FileMode.Open, FileAccess.Read,FileShare.ReadWrite))

            {
                int offset = 0;

                long length = fs.Length;

                int count = (int)length;

                buffer = new byte[count];

                // Read may return fewer bytes than asked, so the loop advances offset until all
                // count bytes are in.
                while (count > 0)
                {
                    int n = fs.Read(buffer, offset, count);

                    if (n == 0) throw new EndOfStreamException();

                    offset += n;

                    count -= n;
                }
            }

            return buffer;

        }
        catch (Exception e)
        {

        }

        return null;
    }

    public static byte[] ReadAllBytes(Stream stream)
    {
        // ToArray copies the whole MemoryStream regardless of its Position; other streams are
        // rewound first, so they must support seeking.
        if (stream is MemoryStream memoryStream)
        {
            return memoryStream.ToArray();
        }
        using (var target = new MemoryStream())
        {
            stream.Seek(0, SeekOrigin.Begin);
            stream.CopyTo(target);
            target.Flush();
            return target.ToArray();
        }
    }

    /// <summary>
    /// Copies a stream that need not seek, from its current position, into a rewound memory
    /// stream. Returns null as soon as more than maxLength bytes have been read.
    /// </summary>
    public static MemoryStream? CopyToMemory(Stream stream, long maxLength)
    {
        var target = new MemoryStream();
        byte[] buffer = new byte[81920];
        int read;
        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            target.Write(buffer, 0, read);
            // Checked after each chunk, so a stream of exactly maxLength bytes is kept: with
            // maxLength 100, a 100-byte stream is returned and a 150-byte one gives null.
            if (target.Length > maxLength)
            {
                target.Dispose();
                return null;
            }
        }
        target.Seek(0, SeekOrigin.Begin);
        return target;
    }
}
