/*
 * Fits a file path into a pixel width by letting the Windows shell function PathCompactPathEx
 * elide it to a character budget, measuring each result in the control's font, and searching for
 * the largest budget that still fits.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fenvalio.Helper
{
    public class PathShortener
    {
        [DllImport("shlwapi.dll", EntryPoint = "PathCompactPathEx")]
        static extern bool PathCompactPathEx([Out] StringBuilder pszOut, string szPath, int cchMax, int dwFlags);

        private static string TruncatePath(string path, int length)
        {
            // The shell function's budget counts the terminating null, so the buffer gets a little
            // extra room.
            var result = new StringBuilder(length + 2);
            PathCompactPathEx(result, path, length, 0);

            return result.ToString();
        }

        public static string ShortenPathString(Control wpfControl, string text, double maxWidth)
        {
            var typeface = new Typeface(wpfControl.FontFamily,
                                        wpfControl.FontStyle,
                                        wpfControl.FontWeight,
                                        wpfControl.FontStretch);

            // First check if the path needs to be trimmed
            var width = MeasureString(wpfControl, typeface, text);
            if(width < maxWidth)
                return text;

            // A binary search over the character budget: it starts at half the text length and
            // moves up or down by a step that halves each round. For a 40-character path the
            // budget goes 20, then 30 if 20 fit, or 10 if it did not, and so on.
            var max = text.Length / 2;

            var offset = text.Length / 2;
            var truncated = "";

            while (offset > 0)
            {
                var currentString = TruncatePath(text, max);
                width = MeasureString(wpfControl, typeface, currentString);
                // Only strictly narrower results count, and the longest such result is kept across
                // rounds.
                if (width < maxWidth && currentString.Length > truncated.Length)
                    truncated = currentString;

                if (width < maxWidth)
                {
                    max += offset;
                }
                else
                {
                    max -= offset;

                    if (max < 0)
                    {
                        break;
                    }
                }
                offset /= 2;
            }
            // Empty when no tried budget fits the width.
            return truncated;
        }

        public static double MeasureString(Control wpfControl, Typeface typeface, string candidate)
        {
            // Measured with the current culture, left-to-right flow and a pixels-per-dip of 1.
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                typeface,
                wpfControl.FontSize,
                Brushes.Black,
                new NumberSubstitution(),
                1);
            return formattedText.Width;
        }
    }
}
