/*
 * Reads image metadata with MetadataExtractor and turns it into a MediaParseResult. Every
 * ParseFile overload ends in CreateMediaParseResult. That method drops three directories and
 * orders the rest so that mask or reduced-image directories come first. It then copies tag names
 * and descriptions into one dictionary, where a later directory overwrites an earlier tag of the
 * same name, so full-image values win. Width and height are then read from the merged tags with
 * their unit text stripped.
 */
using MetadataExtractor;
using IndexCommons.Models;
using IndexCommons.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Directory = MetadataExtractor.Directory;

namespace IndexCommons.Parser
{
    public class RawPhotoFileParser : BaseMediaParser
    {
        public IndexType ParserIndexType => IndexType.Media;

        public RawPhotoFileParser()
        {
        }

        public override FileType FileParserType { get; set; }

        public ApplicationType ApplicationType
        {
            get { return ApplicationType.Default; }
        }

        private IndexCommons.Models.MediaParseResult CreateMediaParseResult(IReadOnlyList<Directory> metadata)
        {
            IndexCommons.Models.MediaParseResult result = new IndexCommons.Models.MediaParseResult();
            result.Metadata = new Dictionary<string, string>();
            
            List<(Directory directory, int priority)> prioritizedDirs = new List<(Directory, int)>();
            foreach (Directory directory in metadata)
            {
                if (directory.Name == "Exif Image" || directory.Name == "Exif Thumbnail" || directory.Name == "File Type")
                {
                    continue;
                }

                // Assign a priority based on whether the directory is a mask or reduced directory
                int priority = IsMaskOrReducedDirectory(directory) ? -1 : 1;
                prioritizedDirs.Add((directory, priority));
            }

            // Prioritize directories that are not masks or reduced
            var orderedDirs = prioritizedDirs.OrderBy(x => x.priority).ToList();

            // AddAllTags overwrites by tag name, so the last directory in this order decides a
            // shared tag. For example, a priority -1 directory's Image Width of 160 is replaced by
            // a main directory's 6000. OrderBy is stable, so directories with equal priority keep
            // their input order.
            foreach ((Directory dir, int priority) in orderedDirs)
            {
                AddAllTags(result.Metadata, dir);
            }

            if (result.Metadata.ContainsKey("Image Width"))
            {
                // Removes the unit words and every letter s. For example, "6000 pixels" becomes
                // "6000 s" after "pixel" is removed, then "6000 " after the s is removed, then
                // "6000" after Trim.
                result.Width = result.Metadata["Image Width"].Replace("pixel", "").Replace("Pixel", "").Replace("px", "").Replace("s", "").Trim();
            }

            if (result.Metadata.ContainsKey("Image Height"))
            {
                result.Height = result.Metadata["Image Height"].Replace("pixel", "").Replace("Pixel", "").Replace("px", "").Replace("s", "").Trim();
            }

            return result;
        }

        public override MediaParseResult ParseFile(Stream stream, string filename)
        {
            if (!stream.CanSeek)
            {
                // An unseekable stream is first copied into memory, with 1073741824 (1 GiB) as the
                // second argument. If the copy comes back null, so does the result.
                using (MemoryStream ms = FileReader.CopyToMemory(stream, 1073741824L))
                {
                    if (ms == null) return null;
                    var metadata = ImageMetadataReader.ReadMetadata(ms);
                    return CreateMediaParseResult(metadata);
                }
            }
            else
            {
                var metadata = ImageMetadataReader.ReadMetadata(stream);
                return CreateMediaParseResult(metadata);
            }
        }

        private void AddAllTags(Dictionary<string, string> output, Directory input)
        {
            foreach (var tag in input.Tags)
            {
                // Tags of type 254 or 255 are skipped, as are tags whose name contains "unknown"
                // in any letter case.
                if (tag.Type == 254 || tag.Type == 255)
                    continue;

                if (tag.Name.ToLower().Contains("unknown"))
                    continue;

                // The indexer assignment means a repeated tag name keeps the description from the
                // last directory processed.
                output[tag.Name] = tag.Description;
            }
        }

        /// <summary>
        /// A directory counts as mask or reduced when any tag other than type 255 has a description
        /// containing "mask" or "reduced", ignoring letter case. A null description counts as
        /// empty.
        /// </summary>
        private bool IsMaskOrReducedDirectory(Directory directory)
        {
            foreach (var tag in directory.Tags)
            {
                if (tag.Type == 255)
                    continue;

                string description = tag.Description?.ToLower() ?? "";
                if (description.Contains("mask") || description.Contains("reduced"))
                {
                    return true;
                }
            }

            return false;
        }


        public override MediaParseResult ParseFile(string filename)
        {
            // Opens the file through CompressedFileReader and hands its inner Stream to the stream
            // overload. The wrapper is disposed afterwards.
            using (var stream = CompressedFileReader.OpenCompressedFileStream(filename, CancellationToken.None))
            {
                return ParseFile(stream.Stream, filename);
            }
        }

        public override MediaParseResult ParseFile(byte[] data, string filename)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                var metadata = ImageMetadataReader.ReadMetadata(ms);
                return CreateMediaParseResult(metadata);
            }
        }

        public override BaseIndexInformation CreateInstance()
        {
            return new MediaIndexInformation();
        }


    }
}
