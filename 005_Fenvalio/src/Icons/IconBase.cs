/*
 * Base class for icon controls: DrawColor stores a color and, when the control has a Path named
 * FillColor, paints that Path with it.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public class IconBase : UserControl
    {
        public System.Windows.Media.Color DrawColor
        {
            get
            {
                return drawColor;
            }

            set
            {
                drawColor = value;

                // Any other element type, or no match, leaves only the stored color changed.
                if (this.FindName("FillColor") is Path drawingElement)
                    drawingElement.Fill = new SolidColorBrush(drawColor);
            }
        }

        /// <summary>
        /// Black until set; this default is not pushed to the Path.
        /// </summary>
        private Color drawColor { get; set; } = System.Windows.Media.Colors.Black;
    }
}
