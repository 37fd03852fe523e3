/*
 * Index information for a file, with an added Origin string.
 */
using System;

namespace IndexCommons.Models
{
    [Serializable]
    public class CompressedIndexInformation : BaseIndexInformation
    {
        public string Origin { get; set; }
    }
}
