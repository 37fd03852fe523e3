/*
 * WPF user control loaded from XAML whose IconColor property passes brushes straight to and from
 * the Fill of its DrawObject element, so it keeps no color state of its own.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public partial class DropDown : UserControl
    {

        public Brush IconColor
        {
            get { return this.DrawObject.Fill; }
            set { this.DrawObject.Fill = value; }
        }


#pragma warning disable CL0002
        public DropDown()
            => InitializeComponent();

    }
}
