/*
 * Presents the NextPage icon as a WPF UserControl whose drawing is defined in the component markup
 * icons/nextpage.xaml. The constructor calls InitializeComponent, which loads that markup into
 * this instance once through Application.LoadComponent. While the markup is parsed, the loader
 * calls Connect with a numbered id and the element object for each named element, and the switch
 * stores each one in its field. After construction, the fields hold a tree of Canvas groups and
 * one Path, all reachable from code. The _contentLoaded flag makes any second InitializeComponent
 * call a no-op.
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
    /// Icon asset for 'NextPage'.
    /// </summary>
    public class NextPage : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Root Canvas, stored for id 1. This field and every other element field stays null until
        /// InitializeComponent has made the loader call Connect.
        /// </summary>
        internal global::System.Windows.Controls.Canvas svg5;
        internal global::System.Windows.Controls.Canvas layer1;
        internal global::System.Windows.Controls.Canvas g982;
        internal global::System.Windows.Controls.Canvas g927;
        internal global::System.Windows.Controls.Canvas g925;
        /// <summary>
        /// The only Shape field in this class. Connect fills it for id 6; every other element field
        /// is a Canvas.
        /// </summary>
        internal global::System.Windows.Shapes.Path path923;
        /// <summary>
        /// g929 through g957 are fifteen Canvas fields filled by ids 7 to 21, in the order they are
        /// declared.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g929;
        internal global::System.Windows.Controls.Canvas g931;
        internal global::System.Windows.Controls.Canvas g933;
        internal global::System.Windows.Controls.Canvas g935;
        internal global::System.Windows.Controls.Canvas g937;
        internal global::System.Windows.Controls.Canvas g939;
        internal global::System.Windows.Controls.Canvas g941;
        internal global::System.Windows.Controls.Canvas g943;
        internal global::System.Windows.Controls.Canvas g945;
        internal global::System.Windows.Controls.Canvas g947;
        internal global::System.Windows.Controls.Canvas g949;
        internal global::System.Windows.Controls.Canvas g951;
        internal global::System.Windows.Controls.Canvas g953;
        internal global::System.Windows.Controls.Canvas g955;
        internal global::System.Windows.Controls.Canvas g957;

        /// <summary>
        /// Set true on the first InitializeComponent call, before the markup is loaded, so any
        /// later call returns at once instead of loading the markup into the same instance again.
        /// </summary>
        private bool _contentLoaded;

        public NextPage()
        {
            // Must come first in the constructor, because the fields are only assigned while this
            // call loads the markup and runs Connect.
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
            global::System.Uri resourceLocater = new global::System.Uri("/Fenvalio;V1.2.0.0;component/icons/nextpage.xaml", global::System.UriKind.Relative);

#line 1 "..\..\..\icons\nextpage.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        /// <summary>
        /// The markup loader calls this, not application code. The explicit interface
        /// implementation keeps it off the class's public members, and the EditorBrowsable
        /// attribute hides it from editor completion.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.8.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // connectionId numbers the named elements in the order the loader meets them, starting
            // at 1, so each case must match its element's position. For example, id 6 arrives with
            // the Path and lands in path923.
            switch (connectionId)
            {
                case 1:
                    this.svg5 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 2:
                    this.layer1 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 3:
                    this.g982 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 4:
                    this.g927 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 5:
                    this.g925 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 6:
                    // The cast throws InvalidCastException if the element delivered for id 6 is
                    // not a Path. That happens if the markup order and this switch no longer
                    // agree.
                    this.path923 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 7:
                    this.g929 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 8:
                    this.g931 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 9:
                    this.g933 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 10:
                    this.g935 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 11:
                    this.g937 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 12:
                    this.g939 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 13:
                    this.g941 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 14:
                    this.g943 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 15:
                    this.g945 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 16:
                    this.g947 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 17:
                    this.g949 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 18:
                    this.g951 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 19:
                    this.g953 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 20:
                    this.g955 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 21:
                    this.g957 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                // An id outside 1 to 21 assigns no field and only sets _contentLoaded, which
                // InitializeComponent has already set to true.
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
