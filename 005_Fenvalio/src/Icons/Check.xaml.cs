/*
 * WPF user control whose only code is a constructor that loads its XAML-declared content via
 * InitializeComponent.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

#pragma warning disable CL0005 // Do not declare types in a namespace
namespace Fenvalio.Icons
{
    public partial class Check : UserControl
    {

#pragma warning disable CL0002
        public Check()
            => InitializeComponent();

    }
}
