/*
 * Adds parsed document content and a provider origin to the base index information and builds the
 * texts that get indexed.
 */
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace IndexCommons.Models
{
    [System.Serializable]
    public class TextIndexInformation : BaseIndexInformation
    {
        #region IIndexInformation Members

        public FileParseResult DocumentContent { get; set; }

        /// <summary>
        /// Represents the type and/or name of the document provider e.g. Dropbox or a share name
        /// </summary>
        public string Origin { get; set; }
        #endregion

        /// <summary>
        /// Joins the file name without extension, every metadata value and the full parsed text,
        /// with ItemSeparator between them.
        /// </summary>
        public override string GetFullTextContent()
        {
            return System.IO.Path.GetFileNameWithoutExtension(FullPath) + ItemSeparator + string.Join(ItemSeparator, DocumentContent.Metadata.Select(x => x.Value)) + ItemSeparator + DocumentContent.ParseResultFullDocument;
        }

        /// <summary>
        /// Each metadata pair becomes key, KeyValueSeparator, value, and the pairs are joined with
        /// ItemSeparator.
        /// </summary>
        public override string GetMetadata()
        {
            return string.Join(ItemSeparator, DocumentContent.Metadata.Select(x => x.Key + KeyValueSeparator + x.Value));
        }
    }
}
