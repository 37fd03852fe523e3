/*
 * WPF user control loaded from XAML; IconColor gets and sets the Fill brush of the DrawObject
 * element directly, so it holds no separate color value.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public partial class DropDownThin : UserControl
    {

        public Brush IconColor
        {
            get { return this.DrawObject.Fill; }
            set { this.DrawObject.Fill = value; }
        }


#pragma warning disable CL0002
        public DropDownThin()
            => InitializeComponent();

    }
}
