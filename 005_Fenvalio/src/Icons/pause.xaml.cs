/*
 * Presents the Pause icon as a WPF UserControl whose drawing sits in the component markup
 * icons/pause.xaml. The constructor calls InitializeComponent, which loads the markup once through
 * Application.LoadComponent. As the loader meets each named element, it calls Connect with an id
 * from 1 to 24 and the element object, and the switch stores each one in its field. The control
 * ends up with Canvas groups and two Path shapes, each under its own pair of groups. The
 * _contentLoaded flag stops a second InitializeComponent call from reloading the markup.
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
    /// Icon asset for 'Pause'.
    /// </summary>
    public class Pause : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Root Canvas for id 1. It stays null, like the other element fields, until the markup
        /// load calls Connect.
        /// </summary>
        internal global::System.Windows.Controls.Canvas svg5;
        internal global::System.Windows.Controls.Canvas layer1;
        /// <summary>
        /// g3062, g2998 and g2996 take ids 3, 4 and 5. Ids follow load order, not the numeric
        /// suffixes, so g3062 comes before g2998.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g3062;
        internal global::System.Windows.Controls.Canvas g2998;
        internal global::System.Windows.Controls.Canvas g2996;
        /// <summary>
        /// First of the two Path fields, id 6.
        /// </summary>
        internal global::System.Windows.Shapes.Path path2994;
        /// <summary>
        /// g3004 and g3002, ids 7 and 8, lead into the second Path.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g3004;
        internal global::System.Windows.Controls.Canvas g3002;
        /// <summary>
        /// Second Path, id 9. Code that needs both shapes must handle path2994 and this field
        /// separately.
        /// </summary>
        internal global::System.Windows.Shapes.Path path3000;
        /// <summary>
        /// g3006 to g3034 are fifteen Canvas fields for ids 10 to 24.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g3006;
        internal global::System.Windows.Controls.Canvas g3008;
        internal global::System.Windows.Controls.Canvas g3010;
        internal global::System.Windows.Controls.Canvas g3012;
        internal global::System.Windows.Controls.Canvas g3014;
        internal global::System.Windows.Controls.Canvas g3016;
        internal global::System.Windows.Controls.Canvas g3018;
        internal global::System.Windows.Controls.Canvas g3020;
        internal global::System.Windows.Controls.Canvas g3022;
        internal global::System.Windows.Controls.Canvas g3024;
        internal global::System.Windows.Controls.Canvas g3026;
        internal global::System.Windows.Controls.Canvas g3028;
        internal global::System.Windows.Controls.Canvas g3030;
        internal global::System.Windows.Controls.Canvas g3032;
        internal global::System.Windows.Controls.Canvas g3034;

        /// <summary>
        /// Set true by the first InitializeComponent call before the load, making any further call
        /// return early.
        /// </summary>
        private bool _contentLoaded;

        public Pause()
        {
            // Triggers the markup load and every Connect call. Without it, all element fields
            // would stay null.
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
            global::System.Uri resourceLocater = new global::System.Uri("/Fenvalio;V1.2.0.0;component/icons/pause.xaml", global::System.UriKind.Relative);

#line 1 "..\..\..\icons\pause.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        /// <summary>
        /// Called by the markup loader with each element. It is hidden from editor completion and
        /// reachable only through the IComponentConnector interface.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.8.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // The ids are load-order positions, so every case must match its element. For example,
            // id 9 must deliver a Path for path3000, and id 10 a Canvas for g3006.
            switch (connectionId)
            {
                case 1:
                    this.svg5 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 2:
                    this.layer1 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 3:
                    this.g3062 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 4:
                    this.g2998 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 5:
                    this.g2996 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 6:
                    // A target that is not a Path throws InvalidCastException during the load.
                    this.path2994 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 7:
                    this.g3004 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 8:
                    this.g3002 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 9:
                    // Same Path cast as id 6; both shape ids depend on the markup keeping these
                    // positions.
                    this.path3000 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 10:
                    this.g3006 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 11:
                    this.g3008 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 12:
                    this.g3010 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 13:
                    this.g3012 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 14:
                    this.g3014 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 15:
                    this.g3016 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 16:
                    this.g3018 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 17:
                    this.g3020 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 18:
                    this.g3022 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 19:
                    this.g3024 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 20:
                    this.g3026 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 21:
                    this.g3028 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 22:
                    this.g3030 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 23:
                    this.g3032 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 24:
                    this.g3034 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                // Any id beyond 24 sets no element field and only sets the already-true load flag.
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
