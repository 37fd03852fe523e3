/*
 * WPF user control loaded from XAML whose one drawn element can be recolored through a write-only
 * property.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public partial class Circle : UserControl
    {

        /// <summary>
        /// Write-only; each set wraps the color in a new SolidColorBrush and assigns it to path12.
        /// </summary>
        public Color IconColor
        {

            set
            {

                path12.Fill = new SolidColorBrush(value);

            }
        }


#pragma warning disable CL0002
        public Circle()
            => InitializeComponent();

    }
}
