/*
 * Records one open batch: its id and the time it started.
 */
using System;

namespace IndexCommons.Models
{
    public class Batch
    {
        public string BatchId { get; set; }

        public DateTime StartTime { get; set; }
    }
}
