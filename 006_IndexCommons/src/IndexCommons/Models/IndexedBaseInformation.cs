/*
 * A flat record of an indexed document in which every field, sizes and dates included, is stored
 * as text. It comes with an extension method that takes the text part out of FullContent.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace IndexCommons.Models
{
    public class IndexedBaseInformation
    {
        public int DocNum { get; set; } = -1;

        public string InternalId { get; set; }

        public string FullContent { get; set; }

        public string Metadata { get; set; }

        public string FullPath { get; set; }

        public string FileSize { get; set; }

        public string FileType { get; set; }

        public string CreationDateTime { get; set; }

        public string LastWriteDateTime { get; set; }

        public string PathWithoutFilename { get; set; }

        public string Extension { get; set; }

        public string FullContentHash { get; set; }

        public string FullBinaryHash { get; set; }

        public string FilenameWithoutExtension { get; set; }

        public string FullPathHashCode { get; set; }
    }

    public static class IndexedBaseInformationExtensions
    {
        public static string GetTextContent(this IndexedBaseInformation a)
        {
            // FullContent is split on ItemSeparator and the last piece is returned. Without a
            // separator the whole string comes back, and a null FullContent throws.
            return a.FullContent.Split(BaseIndexInformation.ItemSeparator, StringSplitOptions.None).LastOrDefault();
        }
    }
}
