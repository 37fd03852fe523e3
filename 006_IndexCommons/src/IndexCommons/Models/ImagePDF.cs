/*
 * Records one file by its full name, together with a Done flag.
 */
using IndexCommons.Utils;

namespace IndexCommons.Models
{
    public class ImagePDF
    {
        public string FullFilename { get; set; }

        public bool Done { get; set; }
    }
}
