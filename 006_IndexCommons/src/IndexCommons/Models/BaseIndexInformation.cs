/*
 * Describes a file to be indexed: its path, binary hash, timestamps, size and type. Helpers derive
 * the directory, extension, bare name and hashes from FullPath. Subclasses supply the text content
 * and metadata, and the base versions of those throw.
 */
using IndexCommons.Utils;
using System;
using System.IO;

namespace IndexCommons.Models
{
    [Serializable]
    public class BaseIndexInformation
    {
        /// <summary>
        /// IndexedBaseInformationExtensions.GetTextContent splits FullContent on ItemSeparator and
        /// keeps the last piece.
        /// </summary>
        public const string ItemSeparator = " A8877721567C46519B1A265AC07541AB ";
        public const string KeyValueSeparator = " A55A41705AB04C37948CC83924F28DCC ";
        public const string PreMarker = "A0ABABE099D14A93816AF2E3E00D653A";
        public const string PostMarker = "EEEEDC632C19483080A40154E6BFC64D";

        public string FullPath { get; set; }

        public string BinaryHash { get; set; }

        public string CreationDateTime { get; set; }

        public string LastWriteDateTime { get; set; }

        public long FileSize { get; set; }

        public FileType FileType { get; set; }

        public string GetPathWithoutFilename() => Path.GetDirectoryName(FullPath);

        /// <summary>
        /// The extension comes back without its dot and in lower case, e.g. "C:\a\B.PDF" gives
        /// "pdf".
        /// </summary>
        public string GetExtension() => Path.GetExtension(FullPath).TrimStart('.').ToLower();

        public string GetFullContentHash() => Hasher.Hash(GetFullTextContent());

        public virtual string GetFullTextContent() { throw new NotImplementedException(); }

        public virtual string GetMetadata() { throw new NotImplementedException(); }

        public string GetFilenameWithoutExtension() => Path.GetFileNameWithoutExtension(FullPath);

        /// <summary>
        /// Paths are lower-cased before hashing, so paths that differ only in letter case get the
        /// same hash.
        /// </summary>
        public string GetFullPathHashCode() => Hasher.Hash(FullPath.ToLower());
    }
}
