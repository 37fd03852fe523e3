/*
 * Tracks open indexing batches in stored settings. Every static helper loads a fresh copy through
 * Load, and AddBatch and RemoveBatch save it straight back, so no state is held between calls.
 * Batches older than 24 hours no longer count as running. GetCheckTimeSpan shortens the check
 * interval the more recently the newest batch started.
 */
using IndexCommons.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace IndexCommons.Models
{
    public class CurrentBatches
    {
        public List<Batch> OpenBatches { get; set; }

        public static CurrentBatches Load()
        {
            CurrentBatches result = new CurrentBatches();
            try
            {
                result = new SettingsStorage<CurrentBatches>().GetSettings();
            }
            catch (DirectoryNotFoundException) { }
            catch (FileNotFoundException) { }

            // Runs on both the loaded instance and the default one. After Load, OpenBatches is
            // therefore never null and holds no null or blank-id entries.
            result.CreateSettingsIfMissing();
            return result;
        }

        public static void AddBatch(string batchId)
        {
            var b = CurrentBatches.Load();
            b.OpenBatches.Add(new Batch { BatchId = batchId, StartTime = DateTime.Now });
            b.Save();
        }

        public static void RemoveBatch(string batchId)
        {
            var b = CurrentBatches.Load();
            // Removes every entry with this id, duplicates included. An unknown id removes
            // nothing, but the list is still saved.
            b.OpenBatches.RemoveAll(x => x.BatchId == batchId);
            b.Save();
        }

        public static bool IsAnyBatchRunning()
        {
            return GetNumberOfBatchesRunning() > 0;
        }

        public static int GetNumberOfBatchesRunning()
        {
            var b = CurrentBatches.Load();

            // Only batches started within the last 24 hours count, so entries that are never
            // removed stop counting after a day.
            DateTime minStartDate = DateTime.Now.AddHours(-24);
            if (b.OpenBatches != null)
            {
                var values = b.OpenBatches.
                    Where(x => x != null).
                    Where(x => x.StartTime > minStartDate);
                return values.Count();

            }
            else
                return 0;
        }

        public static TimeSpan GetCheckTimeSpan()
        {
            var b = CurrentBatches.Load();
            if (b.OpenBatches != null && b.OpenBatches.Count > 0)
            {
                // Load has already removed null entries, so Max sees at least one batch whenever
                // Count is above zero.
                DateTime mostRecentStartTime = b.OpenBatches.
                    Where(x => x != null).
                    Max(x => x.StartTime);
                double secondsSinceMostRecentBatchStart = (DateTime.Now - mostRecentStartTime).TotalSeconds;
                // Example: a batch started 10 minutes ago gives 600 seconds. That is past 300 but
                // under 900, so the interval is 45 seconds.
                if (secondsSinceMostRecentBatchStart < 60 * 5)
                    return TimeSpan.FromSeconds(20);

                if (secondsSinceMostRecentBatchStart < 60 * 15)
                    return TimeSpan.FromSeconds(45);

                if (secondsSinceMostRecentBatchStart < 60 * 60)
                    return TimeSpan.FromSeconds(90);

                if (secondsSinceMostRecentBatchStart < 60 * 60 * 2)
                    return TimeSpan.FromSeconds(180);
            }

            // This covers no open batches, or a newest batch that started two hours or more ago.
            return TimeSpan.FromMinutes(5.0);
        }

        public void Save()
        {
            new SettingsStorage<CurrentBatches>().SetSettings(this);
        }

        private void CreateSettingsIfMissing()
        {
            if (OpenBatches == null)
            {
                OpenBatches = new List<Batch>();    
            }
            else
            {
                OpenBatches.RemoveAll(x => x == null || string.IsNullOrWhiteSpace(x.BatchId));
            }
        }
    }
}
