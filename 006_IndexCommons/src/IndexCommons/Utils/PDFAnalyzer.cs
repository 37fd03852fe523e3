using System;
using System.Collections.Generic;
using System.Linq;
using PDFiumCore;
using IndexCommons.Models;
using System.Runtime.InteropServices;
using IndexCommons.Renderer;

namespace IndexCommons.Utils {
    public class PDFAnalyzer {
        public class Annotation {
            public Rectangle Rect { get; set; }
            public string Text { get; set; }
        }

        static PDFAnalyzer() {
            fpdfview.FPDF_InitLibrary();
        }

        public static PDFHandle PreparePDF(byte[] data) {
            try {
                List<string> temp = new List<string>();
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

        public static Point[] GetAllCharPositions(PDFHandle handle, int pageIndex) {
            lock (PDFHandle.PDFLock) {
                var page = fpdfview.FPDF_LoadPage(handle.Document, pageIndex);
                var tp = fpdf_text.FPDFTextLoadPage(page);

                var cropOrientation = PDFRenderer.GetRotation(page);


                if (handle.NumPages <= 0) return new Point[] { };
                double width = handle.PageSize[pageIndex].width;
                double height = handle.PageSize[pageIndex].height;
                List<Point> values = new List<Point>();
                var counted = fpdf_text.FPDFTextCountChars(tp);

                for (int i = 0; i < counted; i++) {
                    PDFiumCore.FS_RECTF_ size = new PDFiumCore.FS_RECTF_();
                    fpdf_text.FPDFTextGetLooseCharBox(tp, i, size);
                    var offset = PDFRenderer.GetCropOffset(page);
                    var convertedRec = PDFRenderer.TransformRectangle(new Rectangle() { Width = 0, Height = 0, X = (size.Left + size.Right) / 2, Y = (size.Bottom + size.Top) / 2 }, cropOrientation, width, height, offset.cx, offset.cy);

                    values.Add(new Point { X = convertedRec.X, Y = height - convertedRec.Y });
                }
                fpdf_text.FPDFTextClosePage(tp);
                fpdfview.FPDF_ClosePage(page);
                return values.ToArray();
            }
        }
        public static string GetPageSubstring(PDFHandle handle, int pageIndex, int startCharIndex, int endCharIndex) {
            ushort[] buffer = new ushort[32768];
            lock (PDFHandle.PDFLock) {
                var page = fpdfview.FPDF_LoadPage(handle.Document, pageIndex);
                var tp = fpdf_text.FPDFTextLoadPage(page);
                fpdf_text.FPDFTextGetText(tp, startCharIndex, endCharIndex - startCharIndex, ref buffer[0]);
                return ConvertUintArrayToString(buffer);

            }
        }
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

        private static float CalcSingleDistanceSquare(float ax, float ay, float bx, float by) {
            var xd = ax - bx;
            var yd = ay - by;
            return xd * xd + yd * yd;
        }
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
            var min = distances.OrderBy(x => x).Skip(1).First();
            return min;
        }

        public static string ConvertUintArrayToString(ushort[] buffer) {
            int finalZero = 0;
            while (finalZero < 32768 && buffer[finalZero] != 0) {
                finalZero++;
            }
            string result = string.Join("", buffer.Take(finalZero).Select(x => (char)x));
            return result;
        }
    }
}
