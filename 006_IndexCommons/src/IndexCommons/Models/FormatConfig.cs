/*
 * Holds settings for one file extension: the extension, a maximum size in kilobytes and an active
 * flag. Equality ignores letter case in Extension but compares the size and flag exactly.
 * GetHashCode also lower-cases the extension, so configs that count as equal get the same hash.
 */
using IndexCommons.Utils;
using System;
using System.Collections.Generic;

namespace IndexCommons.Models
{
    using System;

    public class FormatConfig : IEquatable<FormatConfig>, IEqualityComparer<FormatConfig>
    {
        public string Extension { get; set; }

        public long MaxFileSizeInKb { get; set; }

        public bool Active { get; set; }

        public FormatConfig()
        {
        }

        public FormatConfig( string extension, long maxFileSizeInKb, bool active)
        {
            Extension = extension;
            MaxFileSizeInKb = maxFileSizeInKb;
            Active = active;
        }

        public bool Equals(FormatConfig other)
        {
            // Both objects and both Extension values must be non-null here.
            if (!this.Extension.ToLower().Equals(other.Extension.ToLower())) return false;
            if (this.MaxFileSizeInKb != other.MaxFileSizeInKb) return false;
            if (this.Active != other.Active) return false;

            return true;
        }

        public bool Equals(FormatConfig x, FormatConfig y)
        {
            // Delegates to the instance Equals, so x must not be null.
            return x.Equals(y);
        }

        public int GetHashCode(FormatConfig obj)
        {
            // XOR combines the three hashes. For example, "PDF" and "pdf" configs with the same
            // size and flag get the same hash.
            return obj.Extension.ToLower().GetHashCode() ^ obj.MaxFileSizeInKb.GetHashCode() ^ obj.Active.GetHashCode();
        }
    }
}
