/*
 * WPF user control loaded from XAML; its second constructor paints both BaseElement1 and
 * BaseElement2 with one given brush.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public partial class MinusOutline : UserControl
    {

#pragma warning disable CL0002
        public MinusOutline() 
            => InitializeComponent();

        /// <summary>
        /// Both elements get the same brush instance, after InitializeComponent has assigned them.
        /// </summary>
        public MinusOutline(Brush iconColor)
        {
            InitializeComponent();
            
            BaseElement1.Fill = iconColor;
            BaseElement2.Fill = iconColor;
        }
    }
}
