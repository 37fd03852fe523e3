/*
 * Holds the minutes until the next index run, a fast-index flag and the last indexed file. It is
 * loaded and saved through SettingsStorage.
 */
using IndexCommons.Utils;
using System.Text.Json;

namespace IndexCommons.Models
{
    public class IndexProgress
    {
        public int MinutesToNextIndex { get; set; }

        public bool NextFastIndex { get; set; }

        public string LastIndexedFile { get; set; }

        public static IndexProgress Load()
        {
            // No exception is caught here, so anything GetSettings throws reaches the caller.
            IndexProgress result = new SettingsStorage<IndexProgress>().GetSettings();

            return result;
        }

        public void Save()
        {
            new SettingsStorage<IndexProgress>().SetSettings(this);
        }
    }
}
