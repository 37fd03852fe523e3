/*
 * Turns a PDF into a searchable PDF by rendering every page to a 300 dpi JPEG, running the
 * Tesseract command-line engine over those images and carrying the recognized text back onto the
 * source document. Main strips any existing text, counts pages to size the progress total, and
 * exports page images. OCRImages then samples pages to detect languages, corrects page orientation
 * with Tesseract's orientation pass, and produces an OCR PDF whose per-page rotations go to
 * PDFHelper.ConvertCopyTextsOver. Static fields hold shared state: console progress counters, and
 * a list of temp files that Main's finally block deletes. TotalPagePercent must be set before any
 * progress update, because the progress setter divides by it.
 */
using Syncfusion.EJ2.PdfViewer;
using Syncfusion.Licensing;
using SkiaSharp.Views.Desktop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using LanguageDetection;
using PDFiumCore;

namespace PDFConverter
{
    public class PDFConverter
    {
        /// <summary>
        /// Maps the two-letter culture names from DetectUsedLanguages to Tesseract model names,
        /// ignoring case. One code can expand to several models: "zh" yields four Chinese variants.
        /// Codes missing from this table are dropped, so a detected language with no entry adds no
        /// model to the final recognition pass.
        /// </summary>
        private static Dictionary<string, string[]> LanguageMapping = new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "de", new string[] { "deu" } },
            { "da", new string[] { "dan" } },
            { "el", new string[] { "ell" } },
            { "en", new string[] { "eng" } },
            { "fi", new string[] { "fin" } },
            { "fr", new string[] { "fra" } },
            { "it", new string[] { "ita" } },
            { "nl", new string[] { "nld" } },
            { "nb", new string[] { "nor" } },
            { "nn", new string[] { "nor" } },
            { "pl", new string[] { "pol" } },
            { "pt", new string[] { "por" } },
            { "es", new string[] { "spa" } },
            { "se", new string[] { "swe", "fin", "nor" } },
            { "sv", new string[] { "swe", "fin" } },
            { "he", new string[] { "heb" } },
            { "ar", new string[] { "ara" } },
            { "zh", new string[] { "chi_sim", "chi_tra", "chi_tra_vert", "chi_sim_vert" } },
            { "ja", new string[] { "jpn","jpn_vert" } },
            { "ko", new string[] { "kor", "kor_vert" } },
        };
        /// <summary>
        /// Holds one page block from Tesseract's orientation output, the .osd file. Keys missing
        /// from a block leave their property at 0.
        /// </summary>
        class OrientationInfo
        {
            public int PageNumber { get; set; }
            public int Rotate { get; set; }
            public int Orientation { get; set; }
            public double OrientationConfidence { get; set; }
            public double ScriptConfidence { get; set; }

            /// <summary>
            /// Each recognised "Key: value" line is parsed from the text after its first colon, and
            /// lines with other prefixes are ignored. int.Parse and double.Parse accept the
            /// surrounding spaces, but a non-numeric value throws and ends the whole conversion.
            /// </summary>
            public OrientationInfo(string[] data)
            {
                foreach (var x in data)
                {
                    if (x.StartsWith("Page number:"))
                    {
                        // This value becomes the dictionary key that
                        // CreateTempFilenamesWithCorrectOrientation looks up with its zero-based
                        // list index n.
                        PageNumber = int.Parse(x.Split(':')[1]);
                    }
                    else if (x.StartsWith("Orientation in degrees:"))
                    {
                        var degree = int.Parse(x.Split(':')[1]);
                        // Snaps any angle to a quarter turn: 30 gives 0, 100 gives 90, 200 gives
                        // 180, and every value of 225 or more gives 270.
                        if (degree < 45) Orientation = 0;
                        else if (degree < 135) Orientation = 90;
                        else if (degree < 225) Orientation = 180;
                        else Orientation = 270;
                    }
                    else if (x.StartsWith("Rotate:"))
                    {
                        var degree = int.Parse(x.Split(':')[1]);
                        // Same quarter-turn snapping as above. This Rotate value is the one passed
                        // to RotateImage and returned to Main as the page rotation.
                        if (degree < 45) Rotate = 0;
                        else if (degree < 135) Rotate = 90;
                        else if (degree < 225) Rotate = 180;
                        else Rotate = 270;
                    }
                    else if (x.StartsWith("Orientation confidence:"))
                    {
                        OrientationConfidence = double.Parse(x.Split(':')[1], System.Globalization.CultureInfo.InvariantCulture);
                        // A confidence within 0.1 of 250 is replaced by 0, so such a block carries
                        // no orientation weight when blocks for the same page are ranked by their
                        // summed confidences.
                        if (Math.Abs(OrientationConfidence - 250) < 0.1) OrientationConfidence = 0;
                    }
                    else if (x.StartsWith("Script confidence:"))
                    {
                        ScriptConfidence = double.Parse(x.Split(':')[1], System.Globalization.CultureInfo.InvariantCulture);
                        // Script confidence of 2 or less counts as none, and so it adds nothing to
                        // the ranking sum.
                        if (ScriptConfidence <= 2) ScriptConfidence = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Runs once, before any static member is first used. It registers the Syncfusion license,
        /// initialises the PDFium library, and points PdfRenderer at the temp folder for its
        /// reference files.
        /// </summary>
        static PDFConverter()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            PDFiumCore.fpdfview.FPDF_InitLibrary();
            PdfRenderer.ReferencePath = Path.GetTempPath();
        }
        /// <summary>
        /// Scans the installed GDI+ encoders and returns the first one whose FormatID matches the
        /// format's Guid. It returns null when no encoder matches.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        private static (double textanteil, double colortextanteil) AnalyseBitmap(Bitmap image)
        {
            using (var clone = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppPArgb))
            {
                Rectangle rect = new Rectangle(0, 0, clone.Width, clone.Height);
                using (var gr = Graphics.FromImage(clone)) { gr.DrawImage(image, rect); }
                var bitmapData = clone.LockBits(rect, ImageLockMode.ReadWrite, clone.PixelFormat);

                double schwarz = 0;
                double bunt = 0;
                var xys = (double)clone.Height * (double)clone.Width;

                unsafe
                {
                    var bitmap = (int*)bitmapData.Scan0;
                    for (var y = 0; y < bitmapData.Height; y++)
                        for (var x = 0; x < bitmapData.Width; x++)
                        {
                            var pixel = bitmap[x + y * bitmapData.Stride / 4];
                            var act = Color.FromArgb(pixel);

                            var r = act.R;
                            var _r = 255 - act.R;

                            var g = act.G;
                            var _g = 255 - act.G;

                            var b = act.B;
                            var _b = 255 - act.B;

                            if (r * r + g * g + b * b < 400) schwarz += 1; // Schwarz
                            else if (_r * _r + _g * _g + _b * _b < 400) schwarz += 1; // Weiß

                            var r2 = g - b;
                            var r3 = b - r;
                            var r1 = r - g;
                            var range = (r2 * r2 + r3 * r3 + r1 * r1) / 3;
                            if (range < 64) bunt += 1;

                        }
                }
                var wschw = schwarz / xys;
                var wbunt = bunt / xys;

                return (wschw, wbunt);
            }
        }

        /// <summary>
        /// Renders the page twice. The first render at default size only yields the 96 dpi pixel
        /// size. The second render scales that size by 300/96, about 3.125, so an 816×1056 px page
        /// becomes 2550×3300 px. The output is a JPEG at quality 80, tagged as 300 dpi, with "jpg"
        /// returned as the extension without a dot.
        /// </summary>
        private static (byte[], string) SavePageImage(PdfRenderer rend, int pagn)
        {
            ImageCodecInfo jpgEncoder = GetEncoder(ImageFormat.Jpeg);
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
            EncoderParameters myEncoderParameters = new EncoderParameters(1);
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 80L);
            myEncoderParameters.Param[0] = myEncoderParameter;

            var img = rend.ExportAsImage(pagn);

            // Determine image to display in 300 dpi
            var originalDPI = 96f;
            var finalDPI = 300f;
            var scale = finalDPI / originalDPI;

            var w = img.Width * scale;
            var h = img.Height * scale;
            // The first image is disposed as soon as its size is read, before the larger render is
            // requested.
            img.Dispose();
            img = rend.ExportAsImage(pagn, new Syncfusion.Drawing.SizeF(w, h), true);

            using Bitmap bitmap = img.ToBitmap();
            // ToBitmap has already produced a separate Bitmap, so the Syncfusion image can be
            // released here while the bitmap is saved below.
            img.Dispose();
            bitmap.SetResolution(finalDPI, finalDPI);

            using (MemoryStream destStream = new MemoryStream())
            {
                bitmap.Save(destStream, jpgEncoder, myEncoderParameters);

                var data = destStream.ToArray();
                return (data, "jpg");
            }
        }

        /// <summary>
        /// A rotation of 0 returns the file's bytes unchanged, with Path.GetExtension's dotted
        /// extension. Path.ChangeExtension handles both this form and the undotted "jpg". 90, 180
        /// and 270 rotate the image clockwise and re-encode it as JPEG quality 80. Any other value
        /// matches no case, so the image is re-encoded without rotation.
        /// </summary>
        private static (byte[], string) RotateImage(string filename, int rotateDegree)
        {
            if (rotateDegree == 0) return (File.ReadAllBytes(filename), Path.GetExtension(filename));

            using var image = new Bitmap(filename);
            var r = RotateFlipType.RotateNoneFlipNone;
            switch (rotateDegree)
            {
                case 90:
                    r = RotateFlipType.Rotate90FlipNone;
                    break;
                case 180:
                    r = RotateFlipType.Rotate180FlipNone;
                    break;
                case 270:
                    r = RotateFlipType.Rotate270FlipNone;
                    break;
            }

            image.RotateFlip(r);


            ImageCodecInfo jpgEncoder = GetEncoder(ImageFormat.Jpeg);
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
            EncoderParameters myEncoderParameters = new EncoderParameters(1);
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 80L);
            myEncoderParameters.Param[0] = myEncoderParameter;

            using (MemoryStream destStream = new MemoryStream())
            {
                image.Save(destStream, jpgEncoder, myEncoderParameters);

                var data = destStream.ToArray();
                return (data, "jpg");
            }
        }

        /// <summary>
        /// Loads the bytes into a separate renderer only to read PageCount. A load failure
        /// propagates, and Main reports it as error code 2.
        /// </summary>
        private static int GetNumberOfPages(byte[] origPDF)
        {
            var rend = new PdfRenderer();
            rend.Load(origPDF);
            return rend.PageCount;
        }
        /// <summary>
        /// Progress units added for each "Page " line that Tesseract writes. StartTesseract sets
        /// the value for each run mode before the process starts.
        /// </summary>
        private static int PercentIncreasePerPage = 0;
        private const double AnalysePercentageOfPages = 10;
        private const int AnalyseMinimumPages = 20;
        /// <summary>
        /// Denominator of the displayed percentage. Main sets it from the page count before any
        /// progress update.
        /// </summary>
        private static int TotalPagePercent = 0;
        private static int currentPagePercent = 0;
        private static string CurrentAction = "";
        /// <summary>
        /// Each assignment redraws one console line in place using carriage returns. For example,
        /// 773 of 1546 prints " 50%" followed by the current action, padded with spaces so that
        /// text left over from a longer earlier action is overwritten.
        /// </summary>
        private static int CurrentPagePercent
        {
            get
            {
                return currentPagePercent;
            }
            set
            {
                currentPagePercent = value;
                Console.Write($"\r{currentPagePercent * 100 / TotalPagePercent,3:D1}% {CurrentAction + "                                              "}\r");
            }
        }
        /// <summary>
        /// Every temp path created during a run is recorded here. Main's finally block deletes
        /// whichever of them still exist, including after an error.
        /// </summary>
        private static List<string> UsedTempFilenames = new List<string>();

        /// <summary>
        /// Writes one JPEG per page under a dashless GUID name in the temp folder. The list keeps
        /// page order, so list index equals zero-based page index, which the rotation lookup and
        /// the returned rotation array depend on. Each page adds one progress unit.
        /// </summary>
        private static List<string> ExportAllImagesToTemp(byte[] origPDF)
        {
            var rend = new PdfRenderer();
            rend.Load(origPDF);
            var result = new List<string>();

            var tempPath = System.IO.Path.GetTempPath();
            for (int pagn = 0; pagn < rend.PageCount; pagn++)
            {
                var (pngBytes, ext) = SavePageImage(rend, pagn);

                string targetFilename = System.IO.Path.Combine(tempPath, Guid.NewGuid().ToString().Replace("-", ""));
                targetFilename = Path.ChangeExtension(targetFilename, ext);

                result.Add(targetFilename);
                UsedTempFilenames.Add(targetFilename);

                System.IO.File.WriteAllBytes(targetFilename, pngBytes);

                CurrentPagePercent++;
            }

            return result;
        }

        /// <summary>
        /// Runs in two passes over one list file. First the file holds only the sampled pages, for
        /// DetectUsedLanguages. Then it is rewritten with all pages, orientation is corrected with
        /// the detected languages, and Tesseract runs in PDF mode. The result is copied to
        /// targetFilename, and the finally block removes the list file, the original page images
        /// and Tesseract's PDF. It returns one rotation per page.
        /// </summary>
        private static int[] OCRImages(List<string> filenames, string targetFilename)
        {
            string tmpFilenameFileList = null;
            string tmpFilenameTarget = null;
            try
            {
                // Check languages
                string tempFilenameFileList = System.IO.Path.GetTempPath();
                // Tesseract accepts a text file with one image path per line as its input, and
                // this path is that list file.
                tmpFilenameFileList = System.IO.Path.Combine(tempFilenameFileList, Guid.NewGuid().ToString().Replace("-", ""));

                // Create list of image filenames for a sample of the pages
                var text = string.Join(Environment.NewLine, GetPageExcerpts(filenames));

                // Add for deletion
                UsedTempFilenames.Add(tmpFilenameFileList);
                File.WriteAllText(tmpFilenameFileList, text);

                // Detect Languages used
                var languages = DetectUsedLanguages(tmpFilenameFileList);

                // Recreate file list for all files
                text = string.Join(Environment.NewLine, filenames);
                // The same list file is reused. It already sits in UsedTempFilenames and is
                // deleted in the finally block below.
                File.WriteAllText(tmpFilenameFileList, text);


                // Rotate files correctly
                CurrentAction = "Correcting page orientations";
                var (orientationFilename, rotations) = CreateTempFilenamesWithCorrectOrientation(tmpFilenameFileList, languages);
                // tempFilenameFileList holds the temp directory, not a file. The base name has no
                // extension because Tesseract appends ".pdf" in PDF mode, which is why
                // ChangeExtension below can find the output.
                var tempBaseFilename = System.IO.Path.Combine(tempFilenameFileList, Guid.NewGuid().ToString().Replace("-", ""));

                CurrentAction = "Performing character recognition";
                UsedTempFilenames.Add(tempBaseFilename);
                // The isPdf argument adds Tesseract's "pdf" config, so output is a PDF with a text
                // layer over each rotated page image.
                StartTesseract(orientationFilename, tempBaseFilename, languages.ToArray(), true, false);


                tmpFilenameTarget = Path.ChangeExtension(tempBaseFilename, "pdf");
                UsedTempFilenames.Add(tmpFilenameTarget);
                // The target is tracked for cleanup too. Main reads it inside its try block,
                // before its finally block deletes tracked files.
                UsedTempFilenames.Add(targetFilename);

                // File.Delete does nothing when the file is absent. Deleting first lets File.Copy,
                // which is called without overwrite, succeed when the target already exists.
                File.Delete(targetFilename);
                File.Copy(tmpFilenameTarget, targetFilename);

                return rotations;
            }
            catch (OCRException ex)
            {
                throw ex;
            }
            finally
            {
                if (!string.IsNullOrEmpty(tmpFilenameFileList)) File.Delete(tmpFilenameFileList);
                // Only the unrotated page exports are deleted here. The rotated copies are tracked
                // in UsedTempFilenames and removed by Main.
                foreach (var file in filenames) File.Delete(file);
                if (!string.IsNullOrEmpty(tmpFilenameTarget)) File.Delete(tmpFilenameTarget);
            }

            // Not reached in practice, since every exception above is passed on to the caller.
            return null;
        }

        /// <summary>
        /// Picks an evenly spread sample of page image paths for language detection, preserving
        /// page order.
        /// </summary>
        private static List<string> GetPageExcerpts(List<string> filenames)
        {
            var result = new List<string>();

            // Sample size is 10% of the pages, but at least 20 and never more than the page count.
            // 500 pages gives 50 pages with incr 0.1, so every tenth page is taken. 30 pages gives
            // 20 pages with incr of about 0.67.
            var c = Math.Min(filenames.Count, Math.Max(AnalyseMinimumPages, AnalysePercentageOfPages * filenames.Count / 100));
            var incr = c / (double)filenames.Count;

            // An accumulator that starts at 1 takes the first page. Each page adds incr, and a
            // page is taken whenever the total reaches 1. With incr 0.1 the pages taken are 0, 10,
            // 20 and so on. With fewer than 20 pages incr is 1, so every page is taken.
            var add = 1d;
            foreach (var filename in filenames)
            {
                if (add >= 1)
                {
                    result.Add(filename);
                    add--;
                }
                add += incr;

            }

            return result;
        }

        /// <summary>
        /// Models joined with "+" for the sample recognition pass. A broad mix of scripts lets text
        /// in any of these scripts reach the language detector.
        /// </summary>
        private static readonly string[] LanguagesToAnalyze = new string[] { "eng", "jpn", "jpn_vert", "chi_sim", "chi_sim_vert", "chi_tra", "chi_tra_vert", "kor", "kor_vert", "ell", "heb", "ara" };

        /// <summary>
        /// Runs recognition on the sample pages only and detects languages from the resulting text.
        /// Other exceptions are passed on to the caller.
        /// </summary>
        private static string[] DetectUsedLanguages(string tempFilename)
        {
            // Orientation is corrected before recognition so that sampled pages are read upright.
            // Tesseract writes plain text to the base name plus ".txt". The detector's language
            // codes become CultureInfo objects and are lifted to a parent culture at most twice,
            // stopping at the invariant culture, whose Name is empty. For example, pt-BR becomes
            // pt, which maps to "por". "en" is always added. Codes are de-duplicated, then mapped
            // and flattened, so the result is not de-duplicated by model: "se" and "sv" both add
            // "swe".
            string tempTextFilename = null;
            try
            {
                string tempFilenameFileList = System.IO.Path.GetTempPath();
                string tesseractTempBaseFilename = System.IO.Path.Combine(tempFilenameFileList, Guid.NewGuid().ToString().Replace("-", ""));

                CurrentAction = "Correcting page orientation for language detection";
                // Rotate files correctly

                var (orientationFilename, rotations) = CreateTempFilenamesWithCorrectOrientation(tempFilename, null);

                CurrentAction = "Detecting used languages";
                StartTesseract(orientationFilename, tesseractTempBaseFilename, LanguagesToAnalyze, false, false, true);

                // Text mode writes its output beside the base name with a .txt extension.
                tempTextFilename = Path.ChangeExtension(tesseractTempBaseFilename, "txt");

                var text = File.ReadAllText(tempTextFilename);

                var languageDetector = new LanguageDetector();
                languageDetector.AddAllLanguages();
                var detectionResult = languageDetector.DetectAll(text);

                var languages = detectionResult.Select(x => new System.Globalization.CultureInfo(x.Language)).Select(x => (x.Parent == null || string.IsNullOrWhiteSpace(x.Parent.Name)) ? x : x.Parent).Select(x => (x.Parent == null || string.IsNullOrWhiteSpace(x.Parent.Name)) ? x : x.Parent).Select(x => x.Name).ToList();
                languages.Add("en");
                languages = languages.Distinct().ToList();

                string[] tmp = languages.Select(x => LanguageMapping.ContainsKey(x) ? LanguageMapping[x] : null).Where(x => x != null).SelectMany(x => x).ToArray();
                return tmp;
            }
            catch (OCRException ex)
            {
                throw ex;
            }
            finally
            {
                // Only the text file is deleted here. The rotated sample images and list file
                // created above are tracked in UsedTempFilenames.
                if (!string.IsNullOrEmpty(tempTextFilename)) File.Delete(tempTextFilename);
            }

            return null;

        }

        /// <summary>
        /// Runs Tesseract with "--psm 0", which performs only orientation and script detection over
        /// every image in the list file and writes base.osd. The output is split into per-page
        /// blocks, and the best block is chosen for each page number. Each listed image is rotated
        /// into a new temp JPEG, and a new list file naming those JPEGs is written. An empty .osd
        /// file raises OCRException code 9.
        /// </summary>
        private static (string, int[]) CreateTempFilenamesWithCorrectOrientation(string tempFilename, string[] languagesToAnalyze)
        {
            if (languagesToAnalyze == null) languagesToAnalyze = LanguagesToAnalyze;
            string tempPath = Path.GetTempPath();
            var foundOrientations = new List<OrientationInfo>();
            ParallelOptions op = new ParallelOptions();
            op.MaxDegreeOfParallelism = 3;
            var tempBaseFilename = System.IO.Path.Combine(tempPath, Guid.NewGuid().ToString().Replace("-", ""));
            var tempTxtFilename = System.IO.Path.ChangeExtension(tempBaseFilename, ".osd");
            UsedTempFilenames.Add(tempTxtFilename);

            // An empty language array is passed because the "--psm 0" branch of StartTesseract
            // adds no "-l" option.
            StartTesseract(tempFilename, tempBaseFilename, new string[0], false, true);
            var dataFound = File.ReadAllLines(tempTxtFilename);
            if (dataFound.Length == 0)
            {
                throw new OCRException("File doesn't seem contain any graphics with text in it (but perhaps real text, which doesn't need any Text Recognition)", 9, null);
            }
            lock (foundOrientations)
            {
                foundOrientations.AddRange(ParseOrientationInfo(dataFound));
            }

            var filenames = File.ReadAllLines(tempFilename);

            // Groups blocks by page number and keeps the one with the highest ScriptConfidence +
            // OrientationConfidence. For example, blocks summing 5.1 and 12.4 for the same page
            // leave the 12.4 block. Grouping guarantees unique keys for ToDictionary.
            var neededRotationOrientations = foundOrientations
                                                        .GroupBy(x => x.PageNumber)
                                                        .Select(x => x.OrderByDescending(y => (y.ScriptConfidence + y.OrientationConfidence)).FirstOrDefault())
                                                        .Where(y => y != null)
                                                        .ToDictionary(x => x.PageNumber);

            List<string> newFilenames = new List<string>();
            for (int n = 0; n < filenames.Length; n++)
            {
                // The zero-based list index is the lookup key. Pages without a block get 0, so
                // RotateImage returns their bytes unchanged.
                int rotate = (neededRotationOrientations.ContainsKey(n) ? neededRotationOrientations[n].Rotate : 0);
                (var data, var outputext) = RotateImage(filenames[n], rotate);
                var outfilename = System.IO.Path.Combine(tempPath, Guid.NewGuid().ToString().Replace("-", ""));
                var outfilename2 = System.IO.Path.ChangeExtension(outfilename, outputext);
                newFilenames.Add(outfilename2);
                UsedTempFilenames.Add(outfilename2);
                File.WriteAllBytes(outfilename2, data);

                // Each rotated page adds one progress unit, on top of the units counted from
                // Tesseract's output.
                CurrentPagePercent++;
            }
            var newOrientationFilename = System.IO.Path.Combine(tempPath, Guid.NewGuid().ToString().Replace("-", ""));
            UsedTempFilenames.Add(newOrientationFilename);
            File.WriteAllLines(newOrientationFilename, newFilenames);

            // The array holds one rotation per page in list order. Pages without an orientation
            // block get 0.
            return (newOrientationFilename, Enumerable.Range(0, filenames.Length).Select(n => neededRotationOrientations.ContainsKey(n) ? neededRotationOrientations[n].Rotate : 0).ToArray());
        }



        /// <summary>
        /// Splits raw .osd lines into blocks, then builds one OrientationInfo from each block.
        /// </summary>
        private static OrientationInfo[] ParseOrientationInfo(string[] data)
        {
            var parts = SplitData(data);
            return parts.Select(x => new OrientationInfo(x)).ToArray();

        }
        /// <summary>
        /// Starts a new block at every line beginning with "Page number". For example, "Page
        /// number: 0", "Rotate: 90", "Page number: 1", "Rotate: 0" gives two blocks of two lines.
        /// Lines before the first marker form a block of their own, and empty input gives no
        /// blocks.
        /// </summary>
        private static string[][] SplitData(string[] data)
        {
            var result = new List<string[]>();
            var tmp = new List<string>();

            foreach (string item in data)
            {
                if (item.StartsWith("Page number"))
                {
                    // ToArray copies the lines, so clearing tmp afterwards does not empty the
                    // block already stored.
                    if (tmp.Count > 0) { result.Add(tmp.ToArray()); }
                    tmp.Clear();
                }

                tmp.Add(item);
            }

            if (tmp.Count > 0) result.Add(tmp.ToArray());

            return result.ToArray();
        }

        /// <summary>
        /// Builds Tesseract's argument list: input, output base, then either "--psm 0" or "-l" with
        /// the languages joined by "+", and optionally the "pdf" config. It also sets the progress
        /// step per page: 4 for orientation, 16 for language analysis, and 6 for the final pass.
        /// Any exception while starting or waiting is wrapped as OCRException code 4.
        /// </summary>
        private static void StartTesseract(string inputFileName, string outputFilename, string[] languages, bool isPdf, bool detectOrientation, bool analyzeLanguage = false)
        {
            try
            {
                using (Process myProcess = new())
                {
                    myProcess.StartInfo.UseShellExecute = false;
                    var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    // tesseract.exe and its working directory are expected in a "Tesseract" folder
                    // beside the running assembly.
                    myProcess.StartInfo.WorkingDirectory = Path.Combine(path, "Tesseract");
                    myProcess.StartInfo.FileName = Path.Combine(myProcess.StartInfo.WorkingDirectory, "tesseract.exe");
                    myProcess.StartInfo.ArgumentList.Add(inputFileName);
                    myProcess.StartInfo.ArgumentList.Add(outputFilename);
                    if (detectOrientation)
                    {
                        myProcess.StartInfo.ArgumentList.Add("--psm");
                        myProcess.StartInfo.ArgumentList.Add("0");
                        PercentIncreasePerPage = 4;
                    }
                    else
                    {
                        myProcess.StartInfo.ArgumentList.Add("-l");
                        myProcess.StartInfo.ArgumentList.Add(string.Join("+", languages));
                        if (analyzeLanguage)
                        {
                            PercentIncreasePerPage = 16;
                        }
                        else
                        {
                            PercentIncreasePerPage = 6;
                        }
                    }
                    if (isPdf) myProcess.StartInfo.ArgumentList.Add("pdf");
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.StartInfo.RedirectStandardError = true;
                    // Progress is counted from standard error lines, which requires standard error
                    // to be redirected above.
                    myProcess.ErrorDataReceived += MyProcess_OutputDataReceived;
                    myProcess.Start();
                    // Asynchronous reading can only begin after Start, and it raises
                    // ErrorDataReceived once per line.
                    myProcess.BeginErrorReadLine();
                    // The loop waits in 1-second slices, so 90 × 60 = 5400 slices bound the wait
                    // at about 90 minutes before the loop is left.
                    var maxMinutes = 90 * 60;
                    while (true)
                    {
                        if (myProcess.WaitForExit(1000)) break;
                        maxMinutes--;
                        if (maxMinutes < 0) break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new OCRException("There was a problem on executing Tesseract OCR engine.", 4, ex);
            }
        }

        /// <summary>
        /// Runs on a background thread for each standard error line. Every line starting with "Page
        /// " advances progress by the step set for the current mode.
        /// </summary>
        private static void MyProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e != null && e.Data != null)
                if (e.Data.StartsWith("Page "))
                {
                    CurrentPagePercent += PercentIncreasePerPage;
                }
        }


        /// <summary>
        /// Expects a source path, a target path and an optional third argument. Exit codes are 0 on
        /// success and 1 for usage errors. An OCRException supplies its own code, and this file
        /// raises 2, 4, 7, 8 and 9. Any other exception returns 6.
        /// </summary>
        public static int Main(string[] args)
        {
            Console.WriteLine("AddOCRToPDF © 2023 by Renmero Soldetix");
            Console.WriteLine("");

            // The third argument is compared case-insensitively. Three arguments ending in
            // "--ErrorDetails" are accepted, while any other third argument prints the usage text.
            var validNumberOfParameters = args.Length == 2 || args.Length == 3;
            var parameterFilesWasChecked = args.Length >= 1 && File.Exists(args[0]);
            var showErrorDetails = args.Length >= 3 && args[2].ToLower() == "--errordetails";
            var invalidStandardParameter = args.Length >= 3 && args[2].ToLower() != "--errordetails";

            if (!validNumberOfParameters || !parameterFilesWasChecked || invalidStandardParameter)
            {
                Console.WriteLine("Usage: AddOCRToPDF.exe <source PDF file> <PDF file with OCR> [--errordetails]");
                if (!parameterFilesWasChecked)
                {
                    Console.WriteLine();
                    Console.WriteLine("The source PDF file does not exist. Please check the path and filename.");
                }
                return 1;
            }
            try
            {
                CurrentAction = "Extracting all pages";
                var pdfBytes = File.ReadAllBytes(args[0]);

                var origPDF = pdfBytes;
                // Existing text is stripped before rendering. The merge step still reads the
                // unmodified source file from disk.
                if (AddOCRToPDF.PDFHelper.CheckWhetherContainsText(pdfBytes))
                {
                    Console.WriteLine("WARNING: The source PDF file already contains text. It is possible that after the conversion texts are doubled.");
                    origPDF = AddOCRToPDF.PDFHelper.RemoveAllText(pdfBytes);
                }


                int pages = 0;
                try
                {
                    pages = GetNumberOfPages(origPDF);
                }
                catch (Exception ex)
                {
                    throw new OCRException("The source PDF file can not be opened, the file is either locked or corrupt.", 2, ex);
                }
                // This uses the same sample-size formula as GetPageExcerpts. The total weights
                // each sampled page 22, each page 11, and the final write 6. For example, 100
                // pages sample 20 and give 20×22 + 100×11 + 6 = 1546.
                int pagesToAnalyse = (int)Math.Min(pages, Math.Max(AnalyseMinimumPages, pages * AnalysePercentageOfPages / 100));
                TotalPagePercent = (pagesToAnalyse * 22) + pages * 11 + 6;

                // Analyze languages etc.
                var filenames = ExportAllImagesToTemp(origPDF);


                string tempBaseFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString().Replace("-", ""));
                var tempFilename = Path.ChangeExtension(tempBaseFilename, "pdf");

                var rotations = OCRImages(filenames, tempFilename);

                CurrentAction = "Writing final file";
                // Text from the OCR PDF is carried onto a fresh read of the original source file,
                // not the text-stripped copy. rotations holds, per page in order, the angle each
                // image was turned before recognition.
                var finalPdfBytes = AddOCRToPDF.PDFHelper.ConvertCopyTextsOver(File.ReadAllBytes(tempFilename), File.ReadAllBytes(args[0]), rotations);

                var targetFilename = args[1];
                var ext = Path.GetExtension(targetFilename).ToLower();
                // Forces a .pdf extension. "out.txt" becomes "out.pdf", and "out" becomes
                // "out.pdf".
                if (ext != ".pdf" && ext != "pdf")
                {
                    targetFilename = Path.ChangeExtension(targetFilename, "pdf");
                }
                var targetDir = "";
                try
                {
                    targetDir = Path.GetDirectoryName(targetFilename);
                    // A bare filename yields an empty directory and uses the current one.
                    // CreateDirectory also succeeds when the folder already exists.
                    if (!string.IsNullOrEmpty(targetDir)) Directory.CreateDirectory(targetDir);
                }
                catch (Exception ex)
                {
                    throw new OCRException($"Directory can not be created: {targetDir}", 7, ex);
                }

                try
                {
                    File.WriteAllBytes(targetFilename, finalPdfBytes);
                }
                catch (Exception ex)
                {
                    throw new OCRException($"Target file can not be written", 8, ex);
                }


                // Adds the 6 units reserved in TotalPagePercent for the final write.
                CurrentPagePercent+=6;
                Console.WriteLine();
                Console.WriteLine("DONE: Document with text information was created");
                Console.WriteLine();
                return 0;
            }
            catch (OCRException ex)
            {
                Console.WriteLine();
                Console.WriteLine("ERROR: " + ex.Message);

                if (showErrorDetails)
                {
                    Console.WriteLine();
                    Console.WriteLine("Error details:");
                    Console.WriteLine(ex.StackTrace);
                    if (ex.InnerException != null)
                    {
                        Console.WriteLine(ex.InnerException.HResult);
                        Console.WriteLine(ex.InnerException.Message);
                        Console.WriteLine(ex.InnerException.StackTrace);
                    }
                }
                Console.WriteLine();

                // The process exit code comes from the exception, so each failure kind can be told
                // apart by callers.
                return ex.ErrorCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine();
                Console.WriteLine($"ERROR: An unexpected error occured. Please try again or use --errordetails to see more details about the problem.");

                if (showErrorDetails)
                {
                    Console.WriteLine();
                    Console.WriteLine("Error details:");
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.HResult);
                    Console.WriteLine(ex.StackTrace);
                    if (ex.InnerException != null)
                    {
                        Console.WriteLine(ex.InnerException.Message);
                        Console.WriteLine(ex.InnerException.HResult);
                        Console.WriteLine(ex.InnerException.StackTrace);
                    }
                }
                Console.WriteLine();

                return 6;
            }
            finally
            {
                // Runs on every return path, including usage errors, where the list is still
                // empty, and removes each tracked temp file that still exists.
                foreach (var filename in UsedTempFilenames)
                {
                    if (File.Exists(filename))
                        File.Delete(filename);
                }
            }
        }
    }
}
