/*
 * Persists the list of recent searches through SettingsStorage. Load returns an instance with an
 * empty list when the storage folder or file is missing, and Save writes the current instance
 * back.
 */
using IndexCommons.Utils;
using System.Collections.Generic;

namespace IndexCommons.Models
{
    public class LastSearchStorage
    {
        public List<LastSearch> LastSearches { get; set; }

        public LastSearchStorage()
        {
            LastSearches = new List<LastSearch>();
        }

        public static LastSearchStorage Load()
        {
            var oRes = new LastSearchStorage();
            // Only a missing directory or file is absorbed; any other read failure propagates to
            // the caller.
            try
            {
                oRes = new SettingsStorage<LastSearchStorage>().GetSettings();
            }
            catch (System.IO.DirectoryNotFoundException) { }
            catch (System.IO.FileNotFoundException) { }
            return oRes;
        }

        public void Save()
        {
            new SettingsStorage<LastSearchStorage>().SetSettings(this);
        }
    }
}
