// Stands in for Syncfusion's WPF SfTreeView and its TreeViewNode, which are not served.
// A plain WPF TreeView whose items are built from ItemsSource (children through ChildPropertyName,
// or loaded on demand through LoadOnDemandCommand); only the members the callers use.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Syncfusion.UI.Xaml.TreeView.Engine;
using WpfTreeView = System.Windows.Controls.TreeView;
using WpfTreeViewItem = System.Windows.Controls.TreeViewItem;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.TreeView")]

namespace Syncfusion.UI.Xaml.TreeView
{
    /// <summary>Node: a click on the node itself expands it; Expander: only the expander does.</summary>
    public enum ExpandActionTrigger
    {
        Expander,
        Node
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Each data item becomes a TreeViewItem shown through ItemTemplate. Its children are read from
    /// the property named by ChildPropertyName; without one, a node for which LoadOnDemandCommand
    /// can execute gets an expander, and expanding it the first time runs the command with the
    /// node, which fills it through TreeViewNode.PopulateChildNodes. Set ChildPropertyName,
    /// ItemTemplate and LoadOnDemandCommand before ItemsSource.
    /// </summary>
    public class SfTreeView : WpfTreeView
    {
        private IEnumerable itemsSource;

        public string ChildPropertyName { get; set; }

        public ICommand LoadOnDemandCommand { get; set; }

        public ExpandActionTrigger ExpandActionTrigger { get; set; }

        /// <summary>Kept for the caller; the items have no check boxes of the tree's own.</summary>
        public ObservableCollection<object> CheckedItems { get; set; }

        /// <summary>The data items of the top level; a collection that reports changes rebuilds the tree.</summary>
        public new IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged oldCollection)
                    oldCollection.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newCollection)
                    newCollection.CollectionChanged += SourceChanged;
                Rebuild();
            }
        }

        /// <summary>The data item of the selected node, or null.</summary>
        public new object SelectedItem => (base.SelectedItem as WpfTreeViewItem)?.Header;

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            Items.Clear();
            if (itemsSource == null)
                return;
            foreach (var data in itemsSource)
                Items.Add(CreateNode(data).Item);
        }

        internal TreeViewNode CreateNode(object data)
        {
            var node = new TreeViewNode(this, data);
            var item = node.Item;
            item.Header = data;
            item.HeaderTemplate = ItemTemplate;
            if (ChildPropertyName != null)
            {
                if (data?.GetType().GetProperty(ChildPropertyName)?.GetValue(data) is IEnumerable children)
                    node.PopulateChildNodes(children);
            }
            else if (LoadOnDemandCommand != null && LoadOnDemandCommand.CanExecute(node))
            {
                // A stand-in child, so the expander shows until the real children are loaded.
                item.Items.Add(new WpfTreeViewItem());
                item.Expanded += (s, e) =>
                {
                    if (e.OriginalSource != item || node.ChildNodes.Count > 0 || node.IsLoading)
                        return;
                    node.IsLoading = true;
                    item.Items.Clear();
                    LoadOnDemandCommand.Execute(node);
                };
            }
            return node;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if (ExpandActionTrigger == ExpandActionTrigger.Node && e.NewValue is WpfTreeViewItem item)
                item.IsExpanded = true;
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
        }
    }
}

namespace Syncfusion.UI.Xaml.TreeView.Engine
{
    /// <summary>One node of an SfTreeView: its data item (Content) and its child nodes.</summary>
    public class TreeViewNode
    {
        private readonly SfTreeView tree;

        internal TreeViewNode(SfTreeView tree, object content)
        {
            this.tree = tree;
            Content = content;
        }

        internal WpfTreeViewItem Item { get; } = new WpfTreeViewItem();

        internal bool IsLoading { get; set; }

        public object Content { get; }

        public List<TreeViewNode> ChildNodes { get; } = new List<TreeViewNode>();

        public bool IsExpanded { get => Item.IsExpanded; set => Item.IsExpanded = value; }

        /// <summary>While true the node shows the wait cursor (children are being loaded).</summary>
        public bool ShowExpanderAnimation
        {
            get => Item.Cursor == Cursors.Wait;
            set => Item.Cursor = value ? Cursors.Wait : null;
        }

        /// <summary>Adds a child node for each data item, in the given order.</summary>
        public void PopulateChildNodes(IEnumerable childItems)
        {
            foreach (var data in childItems)
            {
                var child = tree.CreateNode(data);
                ChildNodes.Add(child);
                Item.Items.Add(child.Item);
            }
        }
    }
}
