/*
 * IconBase icon that loads its XAML, then becomes IconCanvas's data context so bindings in that
 * canvas resolve against this control's properties.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public partial class FixedFont : IconBase
    {
#pragma warning disable CL0002
        public FixedFont()
        {
            InitializeComponent();
            this.IconCanvas.DataContext = this;

        }
    }
}
