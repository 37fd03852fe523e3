/*
 * Presents the PlusFilled icon as a WPF UserControl loaded from the component markup
 * icons/plusfilled.xaml, with one Path named BaseElement. Both constructors load the markup
 * through InitializeComponent, which makes the loader call Connect for ids 1 to 3. The brush
 * constructor then overrides that Path's fill, so the icon can be drawn in a chosen colour instead
 * of the colour set in the markup.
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
    /// Icon asset for 'PlusFilled'.
    /// </summary>
    public class PlusFilled : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        internal global::System.Windows.Controls.Canvas svg5;
        internal global::System.Windows.Controls.Canvas layer1;
        /// <summary>
        /// The filled shape, id 3, and the field the brush constructor recolours.
        /// </summary>
        internal global::System.Windows.Shapes.Path BaseElement;

        /// <summary>
        /// Becomes true on the first InitializeComponent call, so any later call does not reload
        /// the markup.
        /// </summary>
        private bool _contentLoaded;

        public PlusFilled()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Colours the icon with the given brush. Passing null sets Fill to null, so the shape
        /// paints no interior.
        /// </summary>
        public PlusFilled(global::System.Windows.Media.Brush iconColor)
        {
            // Must run before the next line, because BaseElement is null until this load calls
            // Connect with id 3.
            InitializeComponent();
            this.BaseElement.Fill = iconColor;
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
            global::System.Uri resourceLocater = new global::System.Uri("/Fenvalio;V1.2.0.0;component/icons/plusfilled.xaml", global::System.UriKind.Relative);

#line 1 "..\..\..\icons\plusfilled.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        /// <summary>
        /// The loader's callback during LoadComponent, hidden from editor completion and reachable
        /// only through IComponentConnector.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.8.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Id 3 must deliver a Path, or the cast throws InvalidCastException. The brush
            // constructor would then never reach its Fill assignment.
            switch (connectionId)
            {
                case 1:
                    this.svg5 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 2:
                    this.layer1 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 3:
                    this.BaseElement = (global::System.Windows.Shapes.Path)(target);
                    break;
                // Any id other than 1 to 3 leaves the fields untouched and only sets the load
                // flag.
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
