/*
 * Presents the NextResult icon as a WPF UserControl backed by the component markup
 * icons/nextresult.xaml. Construction runs InitializeComponent, which loads the markup once
 * through Application.LoadComponent. During that load, Connect receives ids 1 to 27 paired with
 * element objects and stores each element in the matching field. The resulting tree holds Canvas
 * groups, one Path and two Rectangles. Code that touches these fields depends on the constructor
 * having finished the load, and _contentLoaded stops a repeat load from running.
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
    /// Icon asset for 'NextResult'.
    /// </summary>
    public class NextResult : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Outermost Canvas, id 1. Like the other element fields, it is null until Connect assigns
        /// it.
        /// </summary>
        internal global::System.Windows.Controls.Canvas svg5;
        internal global::System.Windows.Controls.Canvas layer1;
        /// <summary>
        /// g86, g13 and g11 get ids 3, 4 and 5. Ids follow the order in which the loader meets the
        /// elements, so a containing group gets a lower id than what it holds, whatever its numeric
        /// suffix.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g86;
        internal global::System.Windows.Controls.Canvas g13;
        internal global::System.Windows.Controls.Canvas g11;
        /// <summary>
        /// Path stored for id 6, nested after the g13 and g11 groups in id order.
        /// </summary>
        internal global::System.Windows.Shapes.Path path9;
        internal global::System.Windows.Controls.Canvas g19;
        internal global::System.Windows.Controls.Canvas g17;
        /// <summary>
        /// First of the two Rectangle fields, id 9. Its case casts the target to Rectangle rather
        /// than Canvas, so a change to this element's type in the markup must be mirrored here.
        /// </summary>
        internal global::System.Windows.Shapes.Rectangle rect15;
        internal global::System.Windows.Controls.Canvas g25;
        internal global::System.Windows.Controls.Canvas g23;
        /// <summary>
        /// Second Rectangle, id 12, reached after the g25 and g23 groups (ids 10 and 11).
        /// </summary>
        internal global::System.Windows.Shapes.Rectangle rect21;
        /// <summary>
        /// g27 to g55 are fifteen Canvas fields for ids 13 to 27.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g27;
        internal global::System.Windows.Controls.Canvas g29;
        internal global::System.Windows.Controls.Canvas g31;
        internal global::System.Windows.Controls.Canvas g33;
        internal global::System.Windows.Controls.Canvas g35;
        internal global::System.Windows.Controls.Canvas g37;
        internal global::System.Windows.Controls.Canvas g39;
        internal global::System.Windows.Controls.Canvas g41;
        internal global::System.Windows.Controls.Canvas g43;
        internal global::System.Windows.Controls.Canvas g45;
        internal global::System.Windows.Controls.Canvas g47;
        internal global::System.Windows.Controls.Canvas g49;
        internal global::System.Windows.Controls.Canvas g51;
        internal global::System.Windows.Controls.Canvas g53;
        internal global::System.Windows.Controls.Canvas g55;

        /// <summary>
        /// Becomes true on the first InitializeComponent call, so later calls skip the load and the
        /// fields are not reassigned.
        /// </summary>
        private bool _contentLoaded;

        public NextResult()
        {
            // Runs the markup load. No element field can be read before this line finishes.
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
            global::System.Uri resourceLocater = new global::System.Uri("/Fenvalio;V1.2.0.0;component/icons/nextresult.xaml", global::System.UriKind.Relative);

#line 1 "..\..\..\icons\nextresult.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        /// <summary>
        /// Entry point for the loader, hidden from editor completion and callable only through the
        /// IComponentConnector interface.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.8.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Maps each id to one field with a cast to that field's type. For example, id 9
            // arrives with a Rectangle and is stored in rect15, while ids 10 and 11 go to Canvas
            // fields.
            switch (connectionId)
            {
                case 1:
                    this.svg5 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 2:
                    this.layer1 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 3:
                    this.g86 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 4:
                    this.g13 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 5:
                    this.g11 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 6:
                    this.path9 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 7:
                    this.g19 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 8:
                    this.g17 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 9:
                    // A target of another type throws InvalidCastException here, which stops the
                    // markup load.
                    this.rect15 = (global::System.Windows.Shapes.Rectangle)(target);
                    break;
                case 10:
                    this.g25 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 11:
                    this.g23 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 12:
                    // Same rule as id 9: this element has to be a Rectangle.
                    this.rect21 = (global::System.Windows.Shapes.Rectangle)(target);
                    break;
                case 13:
                    this.g27 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 14:
                    this.g29 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 15:
                    this.g31 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 16:
                    this.g33 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 17:
                    this.g35 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 18:
                    this.g37 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 19:
                    this.g39 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 20:
                    this.g41 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 21:
                    this.g43 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 22:
                    this.g45 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 23:
                    this.g47 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 24:
                    this.g49 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 25:
                    this.g51 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 26:
                    this.g53 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 27:
                    this.g55 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                // Ids above 27 reach this branch and change no element field, only re-setting the
                // load flag.
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
