/*
 * Keeps a stored list of BadFile entries. Load reads the list through SettingsStorage and Save
 * writes the whole list back, so callers load, change BadFiles and then save.
 */
using IndexCommons.Utils;
using System.Collections.Generic;
using System.IO;
using System.Security.Policy;
using System.Text.Json;

namespace IndexCommons.Models
{
    public class BadFileList
    {
        public List<BadFile> BadFiles { get; set; }

        public BadFileList()
        {
            BadFiles = new List<BadFile>();
        }

        public static BadFileList Load()
        {
            BadFileList result = new BadFileList();
            try
            {
                // A missing settings directory or file leaves the empty list built above. Any
                // other exception reaches the caller.
                result = new SettingsStorage<BadFileList>().GetSettings();
            }
            catch (DirectoryNotFoundException) { }
            catch (FileNotFoundException) { }

            return result;
        }

        public void Save() 
        {
            new SettingsStorage<BadFileList>().SetSettings(this);
        }
    }
}
