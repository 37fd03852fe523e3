/*
 * Pairs a selected date with a DateSelectionMode value.
 */
using System;

namespace IndexCommons.Models
{
    public class DateSelection
    {
        public DateTime SelectedDate { get; set; }

        public DateSelectionMode DateSelectionMode { get; set; }
    }
}
