/*
 * Holds what parsing extracted from one media file: a free-form metadata dictionary, stream
 * properties kept as text, and optional cover image bytes.
 */
using System;
using System.Collections.Generic;

namespace IndexCommons.Models
{
    [Serializable]
    public class MediaParseResult
    {
        /// <summary>
        /// MediaIndexInformation indexes these values as full text and the key/value pairs as
        /// metadata.
        /// </summary>
        public Dictionary<string, string> Metadata { get; set; }

        public string AudioBitrate { get; set; }
        public string Channels { get; set; }
        public string AudioSampleRate { get; set; }
        public string Duration { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public byte[] CoverImage { get; set; }
    }
}
