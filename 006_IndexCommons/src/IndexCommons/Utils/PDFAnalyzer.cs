/*
 * Wraps PDFium to load a PDF from a byte array and to read text ranges, character boxes and
 * annotation contents from its pages. PreparePDF must run first: it loads the document and records
 * every page's size in a PDFHandle, which every other method reads. Each reader holds
 * PDFHandle.PDFLock across its native calls and opens the page, plus its text page where needed.
 * Boxes are shifted by the page's crop offset and turned by its rotation through PDFRenderer, so
 * callers get displayed page coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PDFiumCore;
using IndexCommons.Models;
using System.Runtime.InteropServices;
using IndexCommons.Renderer;

namespace IndexCommons.Utils {
    public class PDFAnalyzer {
        /// <summary>
        /// Result item of GetAnnotations: Rect has non-negative size and is already transformed,
        /// and Text ends before the first zero char.
        /// </summary>
        public class Annotation {
            public Rectangle Rect { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Runs once, before any member of the class is first used, so PDFium is initialized before
        /// PreparePDF or any reader calls into it.
        /// </summary>
        static PDFAnalyzer() {
            fpdfview.FPDF_InitLibrary();
        }

        /// <summary>
        /// Returns null if any step of loading throws. Sizes are read once here, so later calls can
        /// index PageSize by page index without reopening pages.
        /// </summary>
        public static PDFHandle PreparePDF(byte[] data) {
            try {
                List<string> temp = new List<string>();
                // The bytes are copied to unmanaged memory, and the pointer goes to the handle
                // along with the document rather than being freed here.
                IntPtr ptr = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, ptr, data.Length);

                lock (PDFHandle.PDFLock) {
                    var doc = fpdfview.FPDF_LoadMemDocument(ptr, data.Length, null);
                    var pageCount = fpdfview.FPDF_GetPageCount(doc);
                    List<(double width, double height)> sizes = new List<(double, double)>();
                    ushort[] buffer = new ushort[40000];
                    for (int i = 0; i < pageCount; i++) {
                        double w = 0;
                        double h = 0;
                        // Width and height come back through the ref arguments, one tuple per page
                        // in page order, so sizes[i] belongs to page i.
                        fpdfview.FPDF_GetPageSizeByIndex(doc, i, ref w, ref h);
                        sizes.Add((w, h));
                    }
                    return new PDFHandle(pageCount, doc, sizes.ToArray(), ptr);
                }
            }
            catch (Exception) {

            }
            return null;
        }

        /// <summary>
        /// One point per character of the page's text, in text order. Each point is the centre of
        /// the character's loose box, placed like AnalyzePage's boxes, with Y then measured from
        /// the top.
        /// </summary>
        public static Point[] GetAllCharPositions(PDFHandle handle, int pageIndex) {
            lock (PDFHandle.PDFLock) {
                var page = fpdfview.FPDF_LoadPage(handle.Document, pageIndex);
                var tp = fpdf_text.FPDFTextLoadPage(page);

                var cropOrientation = PDFRenderer.GetRotation(page);


                if (handle.NumPages <= 0) return new Point[] { };
                double width = handle.PageSize[pageIndex].Width;
                double height = handle.PageSize[pageIndex].Height;
                List<Point> values = new List<Point>();
                var counted = fpdf_text.FPDFTextCountChars(tp);

                for (int i = 0; i < counted; i++) {
                    PDFiumCore.FS_RECTF_ size = new PDFiumCore.FS_RECTF_();
                    fpdf_text.FPDFTextGetLooseCharBox(tp, i, size);
                    var offset = PDFRenderer.GetCropOffset(page);
                    // A zero-size rectangle at the box centre, so only that point is moved by the
                    // rotation and crop offset.
                    var convertedRec = PDFRenderer.TransformRectangle(new Rectangle() { Width = 0, Height = 0, X = (size.Left + size.Right) / 2, Y = (size.Bottom + size.Top) / 2 }, cropOrientation, width, height, offset.cx, offset.cy);

                    // Flips to a top-down Y: on a page 792 high, a transformed Y of 700 becomes
                    // 92.
                    values.Add(new Point { X = convertedRec.X, Y = height - convertedRec.Y });
                }
                fpdf_text.FPDFTextClosePage(tp);
                fpdfview.FPDF_ClosePage(page);
                return values.ToArray();
            }
        }
        /// <summary>
        /// Text of characters startCharIndex (inclusive) to endCharIndex (exclusive); the result
        /// stops at the first zero in the buffer.
        /// </summary>
        public static string GetPageSubstring(PDFHandle handle, int pageIndex, int startCharIndex, int endCharIndex) {
            // pdfium writes the range and a closing zero, so the buffer holds at least that many.
            ushort[] buffer = new ushort[Math.Max(32768, endCharIndex - startCharIndex + 1)];
            lock (PDFHandle.PDFLock) {
                var page = fpdfview.FPDF_LoadPage(handle.Document, pageIndex);
                var tp = fpdf_text.FPDFTextLoadPage(page);
                // Example: start 10 and end 25 ask for 15 characters, written into a 32768-slot
                // buffer.
                fpdf_text.FPDFTextGetText(tp, startCharIndex, endCharIndex - startCharIndex, ref buffer[0]);
                fpdf_text.FPDFTextClosePage(tp);
                fpdfview.FPDF_ClosePage(page);
                return ConvertUintArrayToString(buffer);

            }
        }

        /// <summary>
        /// Boxes of the characters startCharIndex (inclusive) to endCharIndex (exclusive) of the
        /// page, touching neighbours merged into one box per line run, in displayed page
        /// coordinates (origin bottom left, see PDFRenderer.TransformRectangle).
        /// </summary>
        public static Rectangle[] AnalyzePage(PDFHandle handle, int pageIndex, int startCharIndex, int endCharIndex) {
            lock (PDFHandle.PDFLock) {
                var page = fpdfview.FPDF_LoadPage(handle.Document, pageIndex);
                var tp = fpdf_text.FPDFTextLoadPage(page);
                var rotation = PDFRenderer.GetRotation(page);
                var offset = PDFRenderer.GetCropOffset(page);
                // The end is clamped to the page's character count, so an endCharIndex past the
                // page stops at its last character. A start below zero begins at 0.
                var end = Math.Min(endCharIndex, fpdf_text.FPDFTextCountChars(tp));
                List<FS_RECTF_> runs = new List<FS_RECTF_>();
                FS_RECTF_ last = null;
                for (int i = Math.Max(0, startCharIndex); i < end; i++) {
                    FS_RECTF_ box = new FS_RECTF_();
                    // Characters whose box can't be read, or whose width or height isn't positive,
                    // are skipped and don't become last. The next character is then compared with
                    // the previous kept one.
                    if (fpdf_text.FPDFTextGetLooseCharBox(tp, i, box) == 0 || box.Right - box.Left <= 0 || box.Top - box.Bottom <= 0) continue;
                    var run = runs.LastOrDefault();
                    // Neighbours on one line share an edge, so their second-nearest corners are close.
                    var limit = Math.Max(box.Top - box.Bottom, last == null ? 0 : last.Top - last.Bottom) * 0.5f;
                    // The test is against the last kept character, not the whole run. run is
                    // non-null only once some box was kept, so last is set too. Example: two
                    // 10-high boxes where last.Right equals box.Left share two corners at distance
                    // 0, and 0 <= 5*5 merges them.
                    if (run != null && CalcRectDistancesSquare(last, box) <= limit * limit) {
                        run.Left = Math.Min(run.Left, box.Left);
                        run.Right = Math.Max(run.Right, box.Right);
                        run.Top = Math.Max(run.Top, box.Top);
                        run.Bottom = Math.Min(run.Bottom, box.Bottom);
                    }
                    else {
                        // A copy, so widening the run later leaves the box held in last unchanged.
                        runs.Add(new FS_RECTF_() { Left = box.Left, Right = box.Right, Top = box.Top, Bottom = box.Bottom });
                    }
                    last = box;
                }
                fpdf_text.FPDFTextClosePage(tp);
                fpdfview.FPDF_ClosePage(page);
                double width = handle.PageSize[pageIndex].Width;
                double height = handle.PageSize[pageIndex].Height;
                // Each run becomes its bottom-left corner plus size, is given positive size, and
                // is then rotated and shifted for the page's crop.
                return runs.Select(r => PDFRenderer.TransformRectangle(CorrectOrientation(new Rectangle() { X = r.Left, Y = r.Bottom, Width = r.Right - r.Left, Height = r.Top - r.Bottom }), rotation, width, height, offset.cx, offset.cy)).ToArray();
            }
        }

        /// <summary>
        /// The page's annotations that carry a text (their /Contents), with their box in displayed
        /// page coordinates like AnalyzePage.
        /// </summary>
        public static Annotation[] GetAnnotations(PDFHandle handle, int pageIndex) {
            List<Annotation> result = new List<Annotation>();
            lock (PDFHandle.PDFLock) {
                var page = fpdfview.FPDF_LoadPage(handle.Document, pageIndex);
                var rotation = PDFRenderer.GetRotation(page);
                var offset = PDFRenderer.GetCropOffset(page);
                double width = handle.PageSize[pageIndex].Width;
                double height = handle.PageSize[pageIndex].Height;
                int count = fpdf_annot.FPDFPageGetAnnotCount(page);
                for (int i = 0; i < count; i++) {
                    var annot = fpdf_annot.FPDFPageGetAnnot(page, i);
                    if (annot == null) continue;
                    var rect = new FS_RECTF_();
                    // A first call with no buffer returns the byte length of the UTF-16 value,
                    // including its closing zero. Two bytes is the zero alone, so empty contents
                    // are skipped.
                    uint bytes = fpdf_annot.FPDFAnnotGetStringValue(annot, "Contents", IntPtr.Zero, 0);
                    if (bytes > 2 && fpdf_annot.FPDFAnnotGetRect(annot, rect) != 0) {
                        // Example: "Hi" reports 6 bytes, which gives 3 slots for 'H', 'i' and the
                        // zero.
                        ushort[] text = new ushort[bytes / 2];
                        // Pinned so the garbage collector can't move the array while PDFium writes
                        // into it.
                        var pinned = GCHandle.Alloc(text, GCHandleType.Pinned);
                        try {
                            fpdf_annot.FPDFAnnotGetStringValue(annot, "Contents", pinned.AddrOfPinnedObject(), bytes);
                        }
                        finally {
                            pinned.Free();
                        }
                        var box = CorrectOrientation(new Rectangle() { X = rect.Left, Y = rect.Bottom, Width = rect.Right - rect.Left, Height = rect.Top - rect.Bottom });
                        result.Add(new Annotation() {
                            Rect = PDFRenderer.TransformRectangle(box, rotation, width, height, offset.cx, offset.cy),
                            Text = new string(text.TakeWhile(x => x != 0).Select(x => (char)x).ToArray())
                        });
                    }
                    // Every non-null annotation handle is closed here, whether or not a text was
                    // read from it.
                    fpdf_annot.FPDFPageCloseAnnot(annot);
                }
                fpdfview.FPDF_ClosePage(page);
            }
            return result.ToArray();
        }
        /// <summary>
        /// Returns a rectangle with non-negative size. Example: X 100 with Width -20 becomes X 80
        /// with Width 20.
        /// </summary>
        private static Rectangle CorrectOrientation(Rectangle a) {
            Rectangle rec = new Rectangle(a);
            if (rec.Width < 0) {
                rec.X += rec.Width;
                rec.Width = -rec.Width;
            }
            if (rec.Height < 0) {
                rec.Y += rec.Height;
                rec.Height = -rec.Height;
            }
            return rec;
        }

        /// <summary>
        /// Squared distance, so callers compare it against a squared limit and skip the square
        /// root.
        /// </summary>
        private static float CalcSingleDistanceSquare(float ax, float ay, float bx, float by) {
            var xd = ax - bx;
            var yd = ay - by;
            return xd * xd + yd * yd;
        }
        /// <summary>
        /// Second-smallest of the squared corner-to-corner distances listed below between a and b.
        /// </summary>
        private static float CalcRectDistancesSquare(FS_RECTF_ a, FS_RECTF_ b) {
            List<float> distances = new List<float>();
            distances.Add(CalcSingleDistanceSquare(a.Left, a.Top, b.Left, b.Top));
            distances.Add(CalcSingleDistanceSquare(a.Left, a.Top, b.Right, b.Top));
            distances.Add(CalcSingleDistanceSquare(a.Left, a.Top, b.Left, b.Bottom));
            distances.Add(CalcSingleDistanceSquare(a.Left, a.Top, b.Right, b.Top));

            distances.Add(CalcSingleDistanceSquare(a.Right, a.Top, b.Left, b.Top));
            distances.Add(CalcSingleDistanceSquare(a.Right, a.Top, b.Right, b.Top));
            distances.Add(CalcSingleDistanceSquare(a.Right, a.Top, b.Left, b.Bottom));
            distances.Add(CalcSingleDistanceSquare(a.Right, a.Top, b.Right, b.Top));

            distances.Add(CalcSingleDistanceSquare(a.Left, a.Bottom, b.Left, b.Top));
            distances.Add(CalcSingleDistanceSquare(a.Left, a.Bottom, b.Right, b.Top));
            distances.Add(CalcSingleDistanceSquare(a.Left, a.Bottom, b.Left, b.Bottom));
            distances.Add(CalcSingleDistanceSquare(a.Left, a.Bottom, b.Right, b.Top));

            distances.Add(CalcSingleDistanceSquare(a.Right, a.Bottom, b.Left, b.Top));
            distances.Add(CalcSingleDistanceSquare(a.Right, a.Bottom, b.Right, b.Top));
            distances.Add(CalcSingleDistanceSquare(a.Right, a.Bottom, b.Left, b.Bottom));
            distances.Add(CalcSingleDistanceSquare(a.Right, a.Bottom, b.Right, b.Top));
            // Skipping the smallest means a single touching corner, as for diagonal neighbours,
            // isn't enough to count as close. The list always holds sixteen values, so First can't
            // throw.
            var min = distances.OrderBy(x => x).Skip(1).First();
            return min;
        }

        /// <summary>
        /// Reads up to the first zero, or the whole buffer if there is none; an empty buffer gives
        /// an empty string.
        /// </summary>
        public static string ConvertUintArrayToString(ushort[] buffer) {
            int finalZero = 0;
            while (finalZero < buffer.Length && buffer[finalZero] != 0) {
                finalZero++;
            }
            string result = string.Join("", buffer.Take(finalZero).Select(x => (char)x));
            return result;
        }
    }
}
