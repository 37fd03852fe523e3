/*
 * Holds one file entry: its full name, its modification time and a count.
 */
using IndexCommons.Utils;
using System;

namespace IndexCommons.Models
{
    public class BadFile
    {
        public string FullFilename { get; set; }

        public DateTime ModificationDateTime { get; set; }

        public int Count { get; set; }
    }
}
