/*
 * Computes SHA-256 digests of strings, byte arrays, files and streams, each returned as 64
 * uppercase hex characters without separators. String input is hashed as its UTF-8 bytes, and the
 * file overload opens the file read-only and delegates to the stream overload.
 */
namespace IndexCommons.Utils
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    public class Hasher
    {
        public static string Hash(string input)
        {
            return Hash(Encoding.UTF8.GetBytes(input));
        }

        public static string HashFile(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return HashFile(fs);
            }
        }
        
        /// <summary>
        /// A seekable stream is hashed from its start and its position is restored afterwards; a
        /// non-seekable one is hashed from its current point and is left consumed.
        /// </summary>
        public static string HashFile(Stream stream)
        {
            var pos = 0L;
            if (stream.CanSeek)
            {
                pos = stream.Position;
                stream.Seek(0, SeekOrigin.Begin);
            }
            // Create a new SHA256 instance
            SHA256Managed hashstring = new SHA256Managed();

            // Hash the open file stream                        
            byte[] buffer = new byte[1 << 20];

            // Reads in 1 MiB chunks; the zero-length TransformFinalBlock at end of stream
            // completes the digest, so an empty stream also hashes correctly.
            while (true)
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read == 0)
                {
                    hashstring.TransformFinalBlock(buffer, 0, 0);
                    break;
                }
                else
                {
                    hashstring.TransformBlock(buffer, 0, read, null, 0);
                }
            }

            if (stream.CanSeek)
            {
                stream.Seek(pos, SeekOrigin.Begin);
            }

            // Convert the byte array to a string and return:
            return BitConverter.ToString(hashstring.Hash).Replace("-", "");
        }

        /// <summary>
        /// BitConverter yields pairs like "AB-CD"; removing the dashes leaves the 64-character hex
        /// string.
        /// </summary>
        public static string Hash(byte[] input)
        {
            SHA256Managed hashstring = new SHA256Managed();
            return BitConverter.ToString(hashstring.ComputeHash(input)).Replace("-", "");
        }
    }
}
