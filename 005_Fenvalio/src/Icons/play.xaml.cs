/*
 * Presents the Play icon as a WPF UserControl whose drawing comes from the component markup
 * icons/play.xaml. The constructor calls InitializeComponent, which loads the markup once through
 * Application.LoadComponent. The loader reports each named element to Connect with an id from 1 to
 * 21, and the switch stores it in the matching field. The result is a chain of Canvas groups
 * around a single Path, followed by fifteen more Canvas groups. _contentLoaded makes repeated
 * InitializeComponent calls return without reloading.
 */
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable CS0169 // Field is never used
#pragma warning disable CS0067 // Event is never used
#pragma warning disable IDE0044 // Suggest making field readonly
#pragma warning disable CS0649 // Field is never assigned

namespace Fenvalio.Icons
{
    /// <summary>
    /// Icon asset for 'Play'.
    /// </summary>
    public class Play : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Root Canvas, id 1. Every element field is null until Connect runs during the
        /// constructor's InitializeComponent call.
        /// </summary>
        internal global::System.Windows.Controls.Canvas svg5;
        internal global::System.Windows.Controls.Canvas layer1;
        /// <summary>
        /// g2886, g2831 and g2829 get ids 3 to 5 in load order. That is why g2886 comes first
        /// despite its higher suffix.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g2886;
        internal global::System.Windows.Controls.Canvas g2831;
        internal global::System.Windows.Controls.Canvas g2829;
        /// <summary>
        /// The sole Path in this icon, id 6. The other twenty element fields are all Canvas.
        /// </summary>
        internal global::System.Windows.Shapes.Path path2827;
        /// <summary>
        /// g2833 to g2861 are fifteen Canvas fields with ids 7 to 21.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g2833;
        internal global::System.Windows.Controls.Canvas g2835;
        internal global::System.Windows.Controls.Canvas g2837;
        internal global::System.Windows.Controls.Canvas g2839;
        internal global::System.Windows.Controls.Canvas g2841;
        internal global::System.Windows.Controls.Canvas g2843;
        internal global::System.Windows.Controls.Canvas g2845;
        internal global::System.Windows.Controls.Canvas g2847;
        internal global::System.Windows.Controls.Canvas g2849;
        internal global::System.Windows.Controls.Canvas g2851;
        internal global::System.Windows.Controls.Canvas g2853;
        internal global::System.Windows.Controls.Canvas g2855;
        internal global::System.Windows.Controls.Canvas g2857;
        internal global::System.Windows.Controls.Canvas g2859;
        internal global::System.Windows.Controls.Canvas g2861;

        /// <summary>
        /// Flag checked at the top of InitializeComponent. Once true, the markup is not loaded
        /// again into this instance.
        /// </summary>
        private bool _contentLoaded;

        public Play()
        {
            // Has to precede any use of the element fields, because only this load assigns them.
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.8.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/Fenvalio;V1.2.0.0;component/icons/play.xaml", global::System.UriKind.Relative);

#line 1 "..\..\..\icons\play.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        /// <summary>
        /// The markup loader calls this once per named element. It is hidden from editor completion
        /// and accessible only through IComponentConnector.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.8.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Positional mapping: id n goes to the n-th declared field. For example, id 6 must
            // arrive with a Path for path2827, and id 7 with a Canvas for g2833.
            switch (connectionId)
            {
                case 1:
                    this.svg5 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 2:
                    this.layer1 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 3:
                    this.g2886 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 4:
                    this.g2831 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 5:
                    this.g2829 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 6:
                    // The only Path cast in this switch. Any other element type at position 6
                    // throws InvalidCastException.
                    this.path2827 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 7:
                    this.g2833 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 8:
                    this.g2835 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 9:
                    this.g2837 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 10:
                    this.g2839 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 11:
                    this.g2841 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 12:
                    this.g2843 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 13:
                    this.g2845 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 14:
                    this.g2847 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 15:
                    this.g2849 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 16:
                    this.g2851 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 17:
                    this.g2853 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 18:
                    this.g2855 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 19:
                    this.g2857 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 20:
                    this.g2859 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 21:
                    this.g2861 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                // An id above 21 assigns nothing and only re-sets the load flag.
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
