/*
 * Converts MOBI bytes to EPUB bytes through a native library call, copying the unmanaged result
 * into a managed array and freeing the native buffer.
 */
using System;
using System.Runtime.InteropServices;
using IndexCommons.Models;

namespace IndexCommons.Utils {
    public class MobiConverter {
       [DllImport("mobiconvert.dll", EntryPoint = "ConvertMobiToEpub", SetLastError = true)]
        private static extern int ConvertMobiToEpub([In] byte[] lpBuffer, long byteInBuffer, out IntPtr lpOutBuffer, out long lpNumberOfBytesRead);

        public static byte[] ConvertMobi(byte[] mobi) {
            int success = ConvertMobiToEpub(mobi, mobi.Length, out var outBuffer, out var outBytesRead);
            // A nonzero return code or an empty result makes the method return null.
            if (success != 0 || outBytesRead <= 0) return null;

            byte[] bytes = new byte[outBytesRead];
            Marshal.Copy(outBuffer, bytes, 0, (int)outBytesRead);
            Marshal.FreeHGlobal(outBuffer);

            return bytes;
        }
        
    }
}
