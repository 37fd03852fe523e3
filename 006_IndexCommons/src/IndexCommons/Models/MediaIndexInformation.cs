/*
 * Index information for a media file, built from its path and a MediaParseResult; both overrides
 * require MediaContent and its Metadata to be set.
 */
using IndexCommons.Utils;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using System;
using System.Linq;

namespace IndexCommons.Models
{
    [Serializable]
    public class MediaIndexInformation : BaseIndexInformation
    {
        /// <summary>
        /// Separators in the file name become spaces, so "My_Song-(Live).mp3" yields "My Song  Live
        /// " and then "mp3". Metadata values, dimensions and audio values follow, all joined by
        /// ItemSeparator, and null values appear as empty text.
        /// </summary>
        public override string GetFullTextContent() => System.IO.Path.GetFileNameWithoutExtension(FullPath).Replace("_", " ").Replace("-", " ").Replace(".", " ").Replace("(", " ").Replace(")", " ").Replace("[", " ").Replace("]", " ") + ItemSeparator
                                                                  + System.IO.Path.GetExtension(FullPath).Trim('.') + ItemSeparator
                                                                  + string.Join(ItemSeparator, MediaContent.Metadata.Select(x => x.Value)) + ItemSeparator
                                                                  + MediaContent.Width + ItemSeparator
                                                                  + MediaContent.Height + ItemSeparator
                                                                  + MediaContent.AudioSampleRate + ItemSeparator
                                                                  + MediaContent.AudioBitrate + ItemSeparator
                                                                  + MediaContent.Channels;

        /// <summary>
        /// Emits key, KeyValueSeparator and value for each metadata entry, in dictionary
        /// enumeration order.
        /// </summary>
        public override string GetMetadata() => string.Join(ItemSeparator, MediaContent.Metadata.Select(x => x.Key + KeyValueSeparator + x.Value));

        public MediaParseResult MediaContent { get; set; }
    }
}
