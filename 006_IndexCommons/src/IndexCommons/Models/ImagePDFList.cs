/*
 * Keeps a stored list of ImagePDF entries. Add loads the stored list, appends the entry unless a
 * file with the same name is already present (letter case ignored), and saves. AddNew wraps a
 * filename as an entry with Done set to false.
 */
using IndexCommons.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Text.Json;

namespace IndexCommons.Models
{
    public class ImagePDFList
    {
        public List<ImagePDF> ImagePDFFiles { get; set; }

        public ImagePDFList()
        {
            ImagePDFFiles = new List<ImagePDF>();
        }

        public static void Add(ImagePDF imagePdf)
        {
            var l = Load();
            // The check ignores letter case, so "A.pdf" and "a.PDF" count as one file. The
            // existing entry, with its Done flag, is kept.
            if (!l.ImagePDFFiles.Any(x => x.FullFilename.Equals(imagePdf.FullFilename, StringComparison.InvariantCultureIgnoreCase)))
            {
                l.ImagePDFFiles.Add(imagePdf);
            }
            // The list is saved even when nothing was added.
            l.Save();
        }

        public static void AddNew(string filename)
        {
            Add(new ImagePDF() {  FullFilename = filename, Done = false });
        }

        public static ImagePDFList Load()
        {
            ImagePDFList result = new ImagePDFList();
            try
            {
                // A missing directory or file leaves the empty list.
                result = new SettingsStorage<ImagePDFList>().GetSettings();
            }
            catch (DirectoryNotFoundException) { }
            catch (FileNotFoundException) { }

            return result;
        }

        public void Save()
        {
            new SettingsStorage<ImagePDFList>().SetSettings(this);
        }
    }
}
