/*
 * WPF user control loaded from XAML, optionally with a brush that replaces the fill of its
 * BaseElement.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public partial class MinusFilled : UserControl
    {
#pragma warning disable CL0002
        public MinusFilled()
            => InitializeComponent();

        /// <summary>
        /// InitializeComponent must run first, since BaseElement is only assigned during it.
        /// </summary>
        public MinusFilled(Brush iconColor)
        {
            InitializeComponent();

            BaseElement.Fill = iconColor;
        }
    }
}
