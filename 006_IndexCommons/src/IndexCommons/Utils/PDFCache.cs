/*
 * Static facade for caching PDF data keyed by a hash string. Every method forwards to one shared
 * AuxiliaryCache instance constructed with the ".cch" argument.
 */
using IndexCommons.Utils;

namespace IndexCommons.Utils {
    public class PDFCache {
        static AuxiliaryCache PDFCacheImplementation = new AuxiliaryCache(".cch");
        public static byte[] GetPDFFromCache(string hash) {
            return PDFCacheImplementation.GetDataFromCache(hash);
        }
        public static bool FileExists(string hash) {
            return PDFCacheImplementation.FileExists(hash);
        }
        public static void SavePDFToCache(string hash, byte[] data) {
            PDFCacheImplementation.SaveDataToCache(hash, data);
        }
    }
}
