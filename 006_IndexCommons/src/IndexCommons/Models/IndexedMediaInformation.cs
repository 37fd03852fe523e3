/*
 * Extends the indexed record with media tags (title, artists, album, genres, track, year) and
 * technical values (bitrate, sample rate, channels, pixel size, duration). The numeric fields are
 * nullable so a missing value can stay empty.
 */
using IndexCommons.Utils;
using System;

namespace IndexCommons.Models
{
    public class IndexedMediaInformation : IndexedBaseInformation
    {
        public string Title { get; set; }

        public string Artists { get; set; }

        public string AlbumArtists { get; set; }

        public string Album { get; set; }

        public string Genres { get; set; }

        public int? Track {  get; set; }

        public int? TrackCount { get; set; }

        public int? Year { get; set; }

        public int? Bitrate { get; set; }

        public int? SampleRate { get; set; }

        public int? Channels { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        public TimeSpan? Duration { get; set; }
    }
}
