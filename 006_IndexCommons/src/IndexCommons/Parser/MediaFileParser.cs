/*
 * Reads tag metadata and technical properties of media files with TagLib through
 * FileBytesAbstraction. The stream, path and byte-array overloads all end in
 * CreateMediaParseResult. That method copies selected public properties of the tag into Metadata
 * by reflection, removes zero, NaN and derived entries, and reports the numeric properties as
 * strings only when they are positive. No exceptions are caught here, so TagLib failures reach the
 * caller.
 */
using IndexCommons.Models;
using TagLib;
using System;
using System.Collections.Generic;
using System.Linq;
using TagLib.Mpeg;
using System.IO;
using IndexCommons.Utils;

namespace IndexCommons.Parser
{
    public class MediaFileParser : BaseMediaParser
    {
        public IndexType ParserIndexType => IndexType.Media;
        /// <summary>
        /// FileParserType has no fixed value in this class. It returns whatever was last assigned.
        /// </summary>
        public override FileType FileParserType { get; set; }
        public Parser.ApplicationType ApplicationType
        {
            get
            {
                return ApplicationType.Default;
            }
        }

        /// <summary>
        /// Reads every public instance property of the tag. Only string[], string, uint, double,
        /// DateTime and DateTime? values are kept, so properties of other types never reach
        /// Metadata. Arrays are joined with ", " and dates use the "G" format. After filtering,
        /// entries whose value is null or whitespace are dropped, for example an empty Title
        /// string.
        /// </summary>
        private Dictionary<string, string> GetAllProperties(object source)
        {

            var type = source.GetType();
            var properties = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            var keyValuePairList = new Dictionary<string, string>();
            foreach (var p in properties)
            {
                if (p.PropertyType == typeof(string[]))
                {
                    keyValuePairList[p.Name] = string.Join(", ", (string[])p.GetValue(source));
                }
                else if (p.PropertyType == typeof(string))
                {
                    keyValuePairList[p.Name] = (string)p.GetValue(source);
                }
                else if (p.PropertyType == typeof(uint))
                {
                    keyValuePairList[p.Name] = ((uint)p.GetValue(source)).ToString();
                }
                else if (p.PropertyType == typeof(double))
                {
                    keyValuePairList[p.Name] = ((double)p.GetValue(source)).ToString();
                }
                else if (p.PropertyType == typeof(DateTime))
                {
                    keyValuePairList[p.Name] = ((DateTime)p.GetValue(source)).ToString("G");
                }
                else if (p.PropertyType == typeof(DateTime?))
                {
                    // A nullable date without a value adds no entry, rather than an empty one.
                    var nullableDate = (DateTime?)p.GetValue(source);
                    if (nullableDate.HasValue)
                    {
                        keyValuePairList[p.Name] = nullableDate.Value.ToString("G");
                    }
                }
            }

            this.FilterAttributes(keyValuePairList);

            return keyValuePairList.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Removes the entry only when its text equals the value exactly, which defaults to "0". A
        /// Year of "0" is removed, while "1999" is kept.
        /// </summary>
        private void FilterValues(Dictionary<string, string> values, string attributeName, string value = "0")
        {
            if (values.ContainsKey(attributeName) && values[attributeName] == value)
            {
                values.Remove(attributeName);
            }
        }

        /// <summary>
        /// Removes the entry whatever its value.
        /// </summary>
        private void FilterValueUnconditional(Dictionary<string, string> values, string attributeName)
        {
            if (values.ContainsKey(attributeName))
            {
                values.Remove(attributeName);
            }
        }


        /// <summary>
        /// Numeric entries whose value is "0" are removed, and replay-gain entries whose value is
        /// "NaN" are removed. The listed First*, Joined*, *Sort and AlbumArtist entries are always
        /// removed, while entries such as Performers and AlbumArtists stay.
        /// </summary>
        private void FilterAttributes(Dictionary<string, string> values)
        {
            FilterValues(values, "Disc");
            FilterValues(values, "DiscCount");
            FilterValues(values, "BeatsPerMinute");
            FilterValues(values, "Track");
            FilterValues(values, "TrackCount");
            FilterValues(values, "Year");

            FilterValues(values, "ReplayGainTrackGain", "NaN");
            FilterValues(values, "ReplayGainTrackPeak", "NaN");
            FilterValues(values, "ReplayGainAlbumGain", "NaN");
            FilterValues(values, "ReplayGainAlbumPeak", "NaN");

            FilterValueUnconditional(values, "FirstArtist");
            FilterValueUnconditional(values, "FirstAlbumArtist");
            FilterValueUnconditional(values, "FirstComposer");
            FilterValueUnconditional(values, "FirstPerformer");
            FilterValueUnconditional(values, "FirstGenre");
            FilterValueUnconditional(values, "JoinedArtists");
            FilterValueUnconditional(values, "JoinedAlbumArtists");
            FilterValueUnconditional(values, "JoinedPerformers");
            FilterValueUnconditional(values, "JoinedComposers");
            FilterValueUnconditional(values, "JoinedGenres");
            FilterValueUnconditional(values, "AlbumArtistsSort");
            FilterValueUnconditional(values, "AlbumSort");
            FilterValueUnconditional(values, "TitleSort");
            FilterValueUnconditional(values, "ComposersSort");
            FilterValueUnconditional(values, "FirstAlbumArtistSort");
            FilterValueUnconditional(values, "FirstComposerSort");
            FilterValueUnconditional(values, "FirstPerformerSort");
            FilterValueUnconditional(values, "JoinedPerformersSort");
            FilterValueUnconditional(values, "PerformersSort");
            FilterValueUnconditional(values, "AlbumArtist");
        }

        public override MediaParseResult ParseFile(Stream stream, string filename)
        {
            // Non-seekable streams are buffered fully in memory. The 1 GiB cap is checked on the
            // buffered size while copying.
            if (stream.CanSeek == false)
            {
                using (MemoryStream source = FileReader.CopyToMemory(stream, 1024 * 1024 * 1024))
                {
                    // When CopyToMemory returns null, the result is null and TagLib is never
                    // called.
                    if (source == null) return null;

                    // ToArray copies the buffered bytes into an array for FileBytesAbstraction,
                    // inside the using block that disposes the MemoryStream.
                    var tagFile = TagLib.File.Create(new FileBytesAbstraction(filename, source.ToArray()));
                    return this.CreateMediaParseResult(tagFile);
                }
            }
            // A seekable stream is passed to TagLib as is. It is not disposed here, so the caller
            // keeps ownership of it.
            var file = TagLib.File.Create(new FileBytesAbstraction(filename, stream));
            return this.CreateMediaParseResult(file);
        }

        public override MediaParseResult ParseFile(string filename)
        {
            // The StreamCascade is disposed only after parsing returns, so its stream stays open
            // for the whole read.
            using (StreamCascade cascade = CompressedFileReader.OpenCompressedFileStream(filename))
            {
                return this.ParseFile(cascade.Stream, filename);
            }
        }

        public override MediaParseResult ParseFile(byte[] data, string filename)
        {
            var file = TagLib.File.Create(new FileBytesAbstraction(filename, data));
            return this.CreateMediaParseResult(file);
        }

        private MediaParseResult CreateMediaParseResult(TagLib.File file)
        {
            // Prefers a front-cover picture and falls back to the first picture of any type. With
            // no pictures, CoverImage is null.
            var imageData = file.Tag.Pictures.FirstOrDefault(x => x.Type == PictureType.FrontCover) ?? file.Tag.Pictures.FirstOrDefault();

            // Each technical value is null unless it is positive. Height and Width use the video
            // dimension and fall back to the photo dimension: a video height of 0 and a photo
            // height of 768 give "768". Duration is given in milliseconds, so 2.5 s becomes
            // "2500".
            return new MediaParseResult()
            {
                Metadata = GetAllProperties(file.Tag),
                AudioBitrate = file.Properties.AudioBitrate > 0 ? file.Properties.AudioBitrate.ToString() : null,
                AudioSampleRate = file.Properties.AudioSampleRate > 0 ? file.Properties.AudioSampleRate.ToString() : null,
                Channels = file.Properties.AudioChannels > 0 ? file.Properties.AudioChannels.ToString() : null,
                Duration = file.Properties.Duration.TotalMilliseconds > 0 ? file.Properties.Duration.TotalMilliseconds.ToString() : null,
                Height = file.Properties.VideoHeight > 0 ? file.Properties.VideoHeight.ToString() : (file.Properties.PhotoHeight > 0 ? file.Properties.PhotoHeight.ToString() : null),
                Width = file.Properties.VideoWidth > 0 ? file.Properties.VideoWidth.ToString() : (file.Properties.PhotoWidth > 0 ? file.Properties.PhotoWidth.ToString() : null),
                CoverImage = imageData?.Data?.Data
            };
        }

        /// <summary>
        /// Returns a new, empty MediaIndexInformation as the index record type for this parser.
        /// </summary>
        public override BaseIndexInformation CreateInstance()
        {
            return new MediaIndexInformation();
        }
    }
}
