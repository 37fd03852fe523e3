/*
 * Presents the OpenBox icon as a WPF UserControl whose shapes come from the component markup
 * icons/openbox.xaml. InitializeComponent, called from the constructor, loads that markup once
 * with Application.LoadComponent. The loader then calls Connect with ids 1 to 29 paired with
 * element objects, and the switch stores each one in the field for that id. Unlike the icons built
 * around a single Path, this one exposes ten Path fields, spread across the root group and the g42
 * group by their id order. The _contentLoaded flag prevents a second load into the same control.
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
    /// Icon asset for 'OpenBox'.
    /// </summary>
    public class OpenBox : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Root Canvas, id 1. Every element field here is null until Connect assigns it during
        /// InitializeComponent.
        /// </summary>
        internal global::System.Windows.Controls.Canvas svg26;
        internal global::System.Windows.Controls.Canvas layer1;
        /// <summary>
        /// Group with id 3; the Paths with ids 4 to 7 come straight after it in load order.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g113;
        /// <summary>
        /// path30 to path36 are four Path fields for ids 4 to 7, met before the g42 group.
        /// </summary>
        internal global::System.Windows.Shapes.Path path30;
        internal global::System.Windows.Shapes.Path path32;
        internal global::System.Windows.Shapes.Path path34;
        internal global::System.Windows.Shapes.Path path36;
        /// <summary>
        /// Canvas with id 8. path38 and path40 (ids 9 and 10) follow it directly in load order.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g42;
        internal global::System.Windows.Shapes.Path path38;
        internal global::System.Windows.Shapes.Path path40;
        /// <summary>
        /// path44 to path50 take ids 11 to 14. They are numbered after path40 even though their
        /// suffixes skip 42, because that suffix belongs to the g42 Canvas.
        /// </summary>
        internal global::System.Windows.Shapes.Path path44;
        internal global::System.Windows.Shapes.Path path46;
        internal global::System.Windows.Shapes.Path path48;
        internal global::System.Windows.Shapes.Path path50;
        /// <summary>
        /// g52 through g80 are fifteen Canvas fields with ids 15 to 29, filled in declaration
        /// order.
        /// </summary>
        internal global::System.Windows.Controls.Canvas g52;
        internal global::System.Windows.Controls.Canvas g54;
        internal global::System.Windows.Controls.Canvas g56;
        internal global::System.Windows.Controls.Canvas g58;
        internal global::System.Windows.Controls.Canvas g60;
        internal global::System.Windows.Controls.Canvas g62;
        internal global::System.Windows.Controls.Canvas g64;
        internal global::System.Windows.Controls.Canvas g66;
        internal global::System.Windows.Controls.Canvas g68;
        internal global::System.Windows.Controls.Canvas g70;
        internal global::System.Windows.Controls.Canvas g72;
        internal global::System.Windows.Controls.Canvas g74;
        internal global::System.Windows.Controls.Canvas g76;
        internal global::System.Windows.Controls.Canvas g78;
        internal global::System.Windows.Controls.Canvas g80;

        /// <summary>
        /// Marks the markup as loaded on the first InitializeComponent call, so a repeat call
        /// returns immediately.
        /// </summary>
        private bool _contentLoaded;

        public OpenBox()
        {
            // Loads the markup and so fills every element field. It has to run before any field is
            // read.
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
            global::System.Uri resourceLocater = new global::System.Uri("/Fenvalio;V1.2.0.0;component/icons/openbox.xaml", global::System.UriKind.Relative);

#line 1 "..\..\..\icons\openbox.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        /// <summary>
        /// Invoked by the loader during LoadComponent. Being an explicit interface member, it
        /// cannot be called on an OpenBox reference without a cast to IComponentConnector.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.8.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Each id must point at the field of the right type: ids 4 to 7, 9 to 14 expect Path
            // objects, and the rest expect Canvas. For example, id 11 must deliver a Path for
            // path44.
            switch (connectionId)
            {
                case 1:
                    this.svg26 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 2:
                    this.layer1 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 3:
                    this.g113 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 4:
                    this.path30 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 5:
                    this.path32 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 6:
                    this.path34 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 7:
                    this.path36 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 8:
                    this.g42 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 9:
                    // Ids 9 and 10 resume the Path run after the Canvas at id 8. A Canvas arriving
                    // here would throw InvalidCastException.
                    this.path38 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 10:
                    this.path40 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 11:
                    this.path44 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 12:
                    this.path46 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 13:
                    this.path48 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 14:
                    this.path50 = (global::System.Windows.Shapes.Path)(target);
                    break;
                case 15:
                    // Switches back to Canvas casts for the remaining fifteen ids.
                    this.g52 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 16:
                    this.g54 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 17:
                    this.g56 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 18:
                    this.g58 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 19:
                    this.g60 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 20:
                    this.g62 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 21:
                    this.g64 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 22:
                    this.g66 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 23:
                    this.g68 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 24:
                    this.g70 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 25:
                    this.g72 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 26:
                    this.g74 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 27:
                    this.g76 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 28:
                    this.g78 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                case 29:
                    this.g80 = (global::System.Windows.Controls.Canvas)(target);
                    break;
                // Reached only by ids outside 1 to 29. It assigns no element field and just sets
                // the load flag, which is already true.
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
