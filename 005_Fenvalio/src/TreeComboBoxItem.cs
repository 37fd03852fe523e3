using IndexCommons.Models;
using Fenvalio.BasicControls;
using Fenvalio.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for TreeComboBoxItem.xaml
    /// </summary>
    public partial class TreeComboBoxItem : ComboBoxItem, IAdditionalInfo
    {
        #region Properties & Delegates



        #region Properties

        /// <summary>
        /// Gets or sets the indention level
        /// </summary>
        public int IndentionLevel { get; set; }
        /// <summary>
        /// Gets or sets the displayed text
        /// </summary>
        public string DisplayText { get; set; }
        /// <summary>
        /// Gets or sets the parent item
        /// </summary>
        public TreeComboBoxItem ParentItem { get; set; }

        /// <summary>
        /// Backing flag for HasChildren; the constructor writes it directly, so the expand button's
        /// visibility is not touched at construction.
        /// </summary>
        bool hasChildren { get; set; } = false;
        /// <summary>
        /// Gets or sets a flag indicating whether this item has childitems
        /// </summary>
        public bool HasChildren
        {
            get { return hasChildren; }
            set
            {
                hasChildren = value;
                // Hidden rather than Collapsed keeps the button's space, so items at the same
                // indention level keep their text aligned whether or not they have children.
                ExpandButton.Visibility = hasChildren ? Visibility.Visible : Visibility.Hidden;
            }
        }
        /// <summary>
        /// Gets or sets the list of childitems
        /// </summary>
        public List<TreeComboBoxItem> Children { get; set; }

        /// <summary>
        /// Gets or sets the additional user data
        /// </summary>
        public object UserData { get; set; }
        /// <summary>
        /// Gets or sets the method used to obtain the text for this item
        /// </summary>
        public Func<object, string> TextSelector { get; set; }
        /// <summary>
        /// Gets or sets the method used to get the list of childitems for this item
        /// </summary>
        public Func<object, IEnumerable<object>> ChildSelector { get; set; }
        /// <summary>
        /// Gets or sets the method used to determine if this item has childitems
        /// </summary>
        public Func<object, bool> HasChildrenSelector { get; set; }

        /// <summary>
        /// Gets or sets the Collapsed-state of this items expander button
        /// </summary>
        public CollapseState CollapseState { get { return ExpandButton.Collapsed ? CollapseState.Collapsed : CollapseState.Expanded; } set { ExpandButton.Collapsed = value == CollapseState.Collapsed; } }

        #endregion

        #region Delegates

        /// <summary>
        /// Sets the handler called when the expand button was clicked
        /// </summary>
        public event ExpandCollapseButton.CollapseInfoEventHandler ExpandButtonClicked;

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes this control
        /// </summary>
        public TreeComboBoxItem()
        {
            // InitializeComponent must run first, since the rest of the constructor uses
            // ExpandButton from the XAML.
            this.InitializeComponent();

            // The XAML binds DisplayText against this item, so the item is its own DataContext.
            this.DataContext = this;
            this.Children = new List<TreeComboBoxItem>();
            // Items start out claiming children until HasChildren is set, and the button stays as
            // the XAML declares it.
            this.hasChildren = true;
            this.ExpandButton.ExpandButtonClicked += this.ExpandButton_ExpandButtonClicked;
            this.KeyUp += Item_KeyUp;

        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handling keyevents - collapsing/expanding nodes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Right expands and Left collapses, and only when the item has children and is in the
            // opposite state; other keys are ignored.
            if (e.Key == System.Windows.Input.Key.Right)
            {
                if (this.CollapseState == CollapseState.Collapsed && this.HasChildren)
                {
                    // This raises ExpandButtonClicked only when a handler is attached. The button's own
                    // state is left to the handler.
                    this.ExpandButtonClicked?.Invoke(this, new CollapseInfoEventArgs() { OldState = CollapseState.Collapsed, NewState = CollapseState.Expanded });
                }
            }
            else if (e.Key == System.Windows.Input.Key.Left)
            {
                if (this.CollapseState == CollapseState.Expanded && this.HasChildren)
                {
                    // Same as the Right key: this raises only with a subscriber and leaves the button's state
                    // unchanged.
                    this.ExpandButtonClicked?.Invoke(this, new CollapseInfoEventArgs() { OldState = CollapseState.Expanded, NewState = CollapseState.Collapsed });
                }
            }

        }

        #region Expand button

        /// <summary>
        /// Handling expand/collapse button clicks
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExpandButton_ExpandButtonClicked(object sender, CollapseInfoEventArgs e)
        {
            // Re-raises the button's event with this item as sender, so handlers can tell which
            // item was toggled.
            if (this.ExpandButtonClicked != null) this.ExpandButtonClicked(this, e);
        }

        #endregion

        #endregion

    }
}
