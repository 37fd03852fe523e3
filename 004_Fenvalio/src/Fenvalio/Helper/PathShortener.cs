/*
 * Fits a folder path into a given pixel width. It measures the text in the control's font, and if
 * the text is too wide, searches for the longest shell-ellipsized form from PathCompactPathEx that
 * still fits. If no tried length fits, the result is an empty string.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fenvalio.Helper
{
    public class PathShortener
    {

        [DllImport("shlwapi.dll", EntryPoint = "PathCompactPathEx")]
        private static extern bool PathCompactPathEx(
            [Out] StringBuilder pszOut, string szPath, int cchMax, int dwFlags);

        /// <summary>
        /// Asks the shell to compact the path to a character limit, with the buffer sized just
        /// above that limit.
        /// </summary>
        private static string TruncatePath(string path, int length)
        {
            var sb = new StringBuilder(length + 2);
            PathCompactPathEx(sb, path, length, 0);
            return sb.ToString();
        }

        public static string ShortenPathString(Control wpfControl, string text, double maxWidth)
        {
            var typeface = new Typeface(wpfControl.FontFamily, wpfControl.FontStyle, wpfControl.FontWeight, wpfControl.FontStretch);
            var width = MeasureString(wpfControl, typeface, text);

            if (width < maxWidth)
                return text;

            // this is a bad algorithm... works though
            int controlide = text.Length / 2;
            int step = text.Length / 2;
            string longest = "";

            while (step > 0)
            {
                string candidate = TruncatePath(text, controlide);
                width = MeasureString(wpfControl, typeface, candidate);

                // Remembers the longest fitting candidate, because the last one tried may be too
                // wide.
                if (width < maxWidth && candidate.Length > longest.Length)
                    longest = candidate;

                if (width < maxWidth)
                {
                    controlide += step;
                }
                else
                {
                    controlide -= step;
                    // A negative count cannot be tried, so the search stops with the best result
                    // found so far.
                    if (controlide < 0)
                    {
                        break;
                    }
                }
                step /= 2;
            }

            return longest;
        }

        /// <summary>
        /// Returns the rendered width in the control's font and size, at a pixels-per-dip of 1.
        /// </summary>
        public static double MeasureString(Control wpfControl, Typeface typeface, string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                wpfControl.FontSize,
                Brushes.Black,
                new(),
                1);

            return formattedText.Width;
        }
    }
}
