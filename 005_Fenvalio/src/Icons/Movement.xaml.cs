/*
 * IconBase icon that loads its XAML and sets itself as Path_5_'s data context, so that path's
 * bindings resolve against this control.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public partial class Movement : IconBase
    {
        #pragma warning disable CL0002
        public Movement()
        {
            InitializeComponent();
            this.Path_5_.DataContext = this;
        }
    }
}
