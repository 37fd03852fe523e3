/*
 * WPF user control loaded from XAML; FillColor repaints its path9 element with the given brush,
 * replacing the fill set in XAML.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public partial class ErrorIcon : UserControl
    {
#pragma warning disable CL0002
        public ErrorIcon()
            => InitializeComponent();
        /// <summary>
        /// Call only after construction, once path9 exists.
        /// </summary>
        public void FillColor(Brush fillColor)
        {
            path9.Fill = fillColor;
        }
    }
}
