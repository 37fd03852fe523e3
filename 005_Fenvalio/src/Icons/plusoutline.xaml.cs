/*
 * Presents the PlusOutline icon as a WPF UserControl loaded from the component markup
 * icons/plusoutline.xaml. The icon is built from two Paths, BaseElement1 and BaseElement2. Both
 * constructors run InitializeComponent, during which the loader hands ids 1 to 4 to Connect and
 * fills the fields. The brush constructor then paints both Paths with the same brush, so the two
 * shapes always match in colour.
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
    /// Icon asset for 'PlusOutline'.
    /// </summary>
    public class PlusOutline : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        internal global::System.Windows.Controls.Canvas svg5;
        internal global::System.Windows.Controls.Canvas layer1;
        /// <summary>
        /// First of the two shapes, id 3. The brush constructor sets its Fill.
        /// </summary>
        internal global::System.Windows.Shapes.Path BaseElement1;
        /// <summary>
        /// Second shape, id 4. It gets the same brush as BaseElement1, so both parts of the outline
        /// share one colour.
        /// </summary>
        internal global::System.Windows.Shapes.Path BaseElement2;

        /// <summary>
        /// Set true on the first InitializeComponent call, turning later calls into no-ops.
        /// </summary>
        private bool _contentLoaded;

        public PlusOutline()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tints the whole icon with the given brush. Both Paths receive the same brush object, so
        /// changing that brush's colour afterwards affects both.
        /// </summary>
        public PlusOutline(global::System.Windows.Media.Brush iconColor)
        {
            // Has to come first, since BaseElement1 and BaseElement2 are null until Connect
            // receives ids 3 and 4.
            InitializeComponent();
            this.BaseElement1.Fill = iconColor;
            this.BaseElement2.Fill = iconColor;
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
            global::System.Uri resourceLocater = new global::System.Uri("/Fenvalio;V1.2.0.0;component/icons/plusoutline.xaml", global::System.UriKind.Relative);

#line 1 "..\..\..\icons\plusoutline.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        /// <summary>
        /// Invoked by the markup loader for each named element. It is hidden from editor completion
        /// and callable only through IComponentConnector.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.8.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids 3 and 4 must both be Path elements, in that order. If they are swapped, the
            // fields trade shapes; if either is another type, the cast throws
            // InvalidCastException.
            switch (connectionId)
            {
                case 1:
                    this.svg5 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 2:
                    this.layer1 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 3:
                    this.BaseElement1 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 4:
                    this.BaseElement2 = (global::System.Windows.Shapes.Path)(target);
                    break;
                // Ids outside 1 to 4 change no element field and only set the load flag.
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
