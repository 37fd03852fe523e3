/*
 * A search term paired with the date it was last searched.
 */
using System;

namespace IndexCommons.Models
{
    public class LastSearch
    {
        public string Term { get; set; }
        public DateTime LastSearchDate { get; set; }
    }
}
