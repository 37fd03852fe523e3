/*
 * Packs one text comparison entry into a short string and back: a single letter for the result
 * type, followed by the two text lengths separated by a comma.
 */
using System.Collections.Generic;
using Torvonex.TextComparer;

namespace IndexCommons.Models
{
    public class ShortCompareResult
    {
        private static Dictionary<string, ComparisonResultType> MapperToType = new Dictionary<string, ComparisonResultType>()
        {
            {"E", ComparisonResultType.Equal},
            {"D", ComparisonResultType.Deleted},
            {"A", ComparisonResultType.Added},
            {"R", ComparisonResultType.Replaced},
            {"I", ComparisonResultType.Inserted}
        };

        private static Dictionary<ComparisonResultType, string> MapperFromType = new Dictionary<ComparisonResultType, string>()
        {
            {ComparisonResultType.Equal, "E"},
            {ComparisonResultType.Deleted, "D"},
            {ComparisonResultType.Replaced, "R"},
            {ComparisonResultType.Inserted, "I"}
        };

        public ComparisonResultType Type { get; set; }
        public int Text1Length { get; set; }
        public int Text2Length { get; set; }

        /// <summary>
        /// Parses the compact form, e.g. "R12,7" gives Replaced with lengths 12 and 7; an unknown
        /// leading letter makes the dictionary lookup throw, and non-numeric lengths make int.Parse
        /// throw.
        /// </summary>
        public static ShortCompareResult CreateShortCompareResult(string obj)
        {
            var texts = obj.Substring(1).Split(",");
            return new ShortCompareResult()
            {
                Type = MapperToType[obj.Substring(0, 1)],
                Text1Length = int.Parse(texts[0]),
                Text2Length = int.Parse(texts[1])
            };
        }

        /// <summary>
        /// Rebuilds the same compact form, so a Deleted entry with lengths 5 and 0 becomes "D5,0".
        /// </summary>
        public override string ToString()
        {
            var result = MapperFromType[Type];
            return result + Text1Length.ToString() + "," + Text2Length.ToString();
        }
    }
}
