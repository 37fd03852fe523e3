/*
 * Presents the PreviousFind icon as a WPF UserControl whose drawing lives in the component markup
 * icons/previousfind.xaml. The constructor calls InitializeComponent, which loads the markup once
 * using Application.LoadComponent. The loader passes each named element to Connect with an id from
 * 1 to 21, and the switch stores it in the field for that id. The fields describe nested Canvas
 * groups holding one Path, followed by fifteen further groups. _contentLoaded keeps a second
 * InitializeComponent call from loading the markup again.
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
    /// Icon asset for 'PreviousFind'.
    /// </summary>
    public class PreviousFind : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Root Canvas, id 1. It and every other element field stay null until InitializeComponent
        /// has run.
        /// </summary>
        internal global::System.Windows.Controls.Canvas svg5;
        internal global::System.Windows.Controls.Canvas layer1;
        /// <summary>
        /// g608, g553 and g551 receive ids 3, 4 and 5. The order comes from load position, not from
        /// the suffix numbers.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g608;
        internal global::System.Windows.Controls.Canvas g553;
        internal global::System.Windows.Controls.Canvas g551;
        /// <summary>
        /// Single Path of this icon, id 6. All other element fields hold Canvas objects.
        /// </summary>
        internal global::System.Windows.Shapes.Path path549;
        /// <summary>
        /// g555 through g583 are fifteen Canvas fields for ids 7 to 21.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g555;
        internal global::System.Windows.Controls.Canvas g557;
        internal global::System.Windows.Controls.Canvas g559;
        internal global::System.Windows.Controls.Canvas g561;
        internal global::System.Windows.Controls.Canvas g563;
        internal global::System.Windows.Controls.Canvas g565;
        internal global::System.Windows.Controls.Canvas g567;
        internal global::System.Windows.Controls.Canvas g569;
        internal global::System.Windows.Controls.Canvas g571;
        internal global::System.Windows.Controls.Canvas g573;
        internal global::System.Windows.Controls.Canvas g575;
        internal global::System.Windows.Controls.Canvas g577;
        internal global::System.Windows.Controls.Canvas g579;
        internal global::System.Windows.Controls.Canvas g581;
        internal global::System.Windows.Controls.Canvas g583;

        /// <summary>
        /// Guards InitializeComponent: true after the first call, so the markup is loaded only once
        /// per instance.
        /// </summary>
        private bool _contentLoaded;

        public PreviousFind()
        {
            // Fills every element field by loading the markup, so nothing may read them before
            // this returns.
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
            global::System.Uri resourceLocater = new global::System.Uri("/Fenvalio;V1.2.0.0;component/icons/previousfind.xaml", global::System.UriKind.Relative);

#line 1 "..\..\..\icons\previousfind.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        /// <summary>
        /// Callback used by the loader while it parses the markup. It is hidden from editor
        /// completion and reachable only through IComponentConnector.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.8.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Each id is the element's load position. For example, id 6 must be the Path stored in
            // path549, and id 21 the Canvas stored in g583.
            switch (connectionId)
            {
                case 1:
                    this.svg5 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 2:
                    this.layer1 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 3:
                    this.g608 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 4:
                    this.g553 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 5:
                    this.g551 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 6:
                    // A non-Path target for id 6 throws InvalidCastException and aborts the load.
                    this.path549 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 7:
                    this.g555 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 8:
                    this.g557 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 9:
                    this.g559 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 10:
                    this.g561 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 11:
                    this.g563 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 12:
                    this.g565 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 13:
                    this.g567 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 14:
                    this.g569 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 15:
                    this.g571 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 16:
                    this.g573 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 17:
                    this.g575 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 18:
                    this.g577 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 19:
                    this.g579 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 20:
                    this.g581 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 21:
                    this.g583 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                // An id above 21 assigns no element field and only re-sets the load flag, which is
                // already true.
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
