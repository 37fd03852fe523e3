/*
 * Stores indexing state: the last indexed files, update start and stop times, full-index flags and
 * counters of seconds already waited. Load falls back to a default instance when the settings
 * directory or file is missing. It then normalises null or negative fields, so callers can read
 * them without null checks. Save writes the whole object back.
 */
using IndexCommons.Utils;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Text.Json;

namespace IndexCommons.Models
{
    public class IndexState
    {
        public string[] LastIndexedFiles { get; set; }

        public DateTime LastIndexUpdateStart { get; set; } = DateTime.MinValue;
        
        public DateTime NextIndexUpdateStart { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Nullable, but Load turns a stored null into false.
        /// </summary>
        public Boolean? DoingFullIndex { get; set; } = false;

        public int? SecondsAlreadyWaitedForReindex { get; set; }

        public int? SecondsAlreadyWaitedForDeletion { get; set; }

        public Boolean? FullIndexComplete { get; set; }

        public DateTime? LastIndexUpdateStop { get; set; }

        public DateTime? LastFullIndexDone { get; set; }

        public static IndexState Load()
        {
            IndexState result = new IndexState();
            try
            {
                result = new SettingsStorage<IndexState>().GetSettings();
            }
            catch (DirectoryNotFoundException) { }
            catch (FileNotFoundException) { }

            result.CreateSettingsIfMissing();
            return result;
        }

        public void Save()
        {
            new SettingsStorage<IndexState>().SetSettings(this);
        }

        private void CreateSettingsIfMissing()
        {
            if (LastIndexedFiles == null) LastIndexedFiles = new string[] { };
            // A null or negative wait is reset to zero, e.g. a stored -5 becomes 0.
            if (SecondsAlreadyWaitedForReindex == null || SecondsAlreadyWaitedForReindex < 0) SecondsAlreadyWaitedForReindex = 0;
            if (SecondsAlreadyWaitedForDeletion == null || SecondsAlreadyWaitedForDeletion < 0) SecondsAlreadyWaitedForDeletion = 0;
            if (FullIndexComplete == null) FullIndexComplete = false;
            if (DoingFullIndex == null) DoingFullIndex = false;
        }
    }
}
