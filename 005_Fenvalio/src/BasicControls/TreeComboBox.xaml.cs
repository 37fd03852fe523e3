/*
 * Presents a lazily loaded tree as a flat, indented list inside TreeComboBoxControl. SetRoots
 * fills the top level using caller-supplied selectors. Expanding a node loads its children once
 * through the same selectors and inserts them right after the parent; after that, collapse and
 * expand only toggle visibility. SetPath walks the tree by matching a caller-chosen path string
 * and expands nodes along the way, and GetPath reads that string back from the current selection.
 * Opening the drop-down expands the ancestors of the selected item, and selection changes are
 * raised again from this control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// Interaction logic for TreeComboBox.xaml
    /// </summary>
    public partial class TreeComboBox : UserControl
    {
        /// <summary>
        /// Selected shortly after SetRoots if nothing else is selected by then: the created header
        /// item, or the first sorted root when no default text is given, or null when there are no
        /// roots.
        /// </summary>
        TreeComboBoxItem? DefaultItem;

        public TreeComboBox()
        {
            InitializeComponent();
            TreeComboBoxControl.SelectionChanged += TreeComboBoxControl_SelectionChanged;
        }

        public string ComboBoxLabelText
        {
            get => TreeComboBoxControl.ComboBoxLabelText;
            set => TreeComboBoxControl.ComboBoxLabelText = value;
        }

        private void TreeComboBoxControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Forwards the inner control's event with this control as sender and the args
            // unchanged.
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        public event SelectionChangedEventHandler? SelectionChanged;

        public double ContainerWidth
        {
            get => TreeComboBoxControl.ContainerWidth;
            set => TreeComboBoxControl.ContainerWidth = value;
        }

       
        
        public string[] RootTextItems { get; private set; }

        public void SetRoots(string defaultItem, IEnumerable<object> rootNodes, Func<object, string> textSelector, Func<object, IEnumerable<object>> childSelector, Func<object, bool> hasChildrenSelector)
        {
            // Kept in the caller's order, unlike the list items, which are sorted
            // case-insensitively below; rootNodes is enumerated twice, so it must yield the same
            // nodes each time.
            RootTextItems = rootNodes.Select(x => textSelector(x)).ToArray();
            var rootTreeItems = rootNodes.Select(x => new TreeComboBoxItem()
            {
                DisplayText = textSelector(x),
                IndentionLevel = 0,
                TextSelector = textSelector,
                ChildSelector = childSelector,
                HasChildrenSelector = hasChildrenSelector,
                HasChildren = hasChildrenSelector(x),
                UserData = x
            }).OrderBy(x => x.DisplayText, StringComparer.InvariantCultureIgnoreCase).ToArray();
            TreeComboBoxControl.ClearItems();
            // A default text adds a header item first; it has no UserData, so SetPath skips it.
            if (defaultItem != null)
            {
                DefaultItem = CreateDefaultItem(defaultItem);
                TreeComboBoxControl.AddItem(DefaultItem);
            }
            else
            {
                DefaultItem = rootTreeItems.FirstOrDefault();
            }
            
            foreach (var item in rootTreeItems)
            {
                item.ExpandButtonClicked += ExpandButtonClicked;
                TreeComboBoxControl.AddItem(item);
            }
            //at start, set selection to the default element
            TreeComboBoxControl.DropDownOpened += TreeComboBoxControl_DropDownOpened;
            // After a 100 ms delay on a worker thread, the default is applied on the UI thread
            // only if nothing has been selected meanwhile, so a selection made in that time is not
            // overridden.
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(100);
                this.Dispatcher.Invoke(() =>
                {
                    if (TreeComboBoxControl.CurrentSelection == null)
                    {
                        TreeComboBoxControl.SetSelection(DefaultItem);
                    }
                });
            });
        }

        /// <summary>
        /// Builds a childless header entry with a bottom border; a null name gives an empty,
        /// collapsed entry.
        /// </summary>
        private TreeComboBoxItem CreateDefaultItem(string? itemName)
        {
            TreeComboBoxItem tcbi = new TreeComboBoxItem()
            {
                DisplayText = itemName ?? "",
                IndentionLevel = 0,
                TextSelector = x => "",
                ChildSelector = x => null,
                HasChildrenSelector = x => false,
                HasChildren = false,
                UserData = null
            };
            tcbi.BorderThickness = new Thickness(0, 0, 0, 1);
            tcbi.BorderBrush = Brushes.Black;
            if (itemName == null)
                tcbi.Visibility = Visibility.Collapsed;
            return tcbi;
        }

        private void TreeComboBoxControl_DropDownOpened(object? sender, RoutedEventArgs e)
        {
            // Starts at the parent, so only the chain above the selected item is expanded, not the
            // item itself.
            ExpandPath((TreeComboBoxControl.CurrentSelection as TreeComboBoxItem)?.ParentItem);

        }

        /// <summary>
        /// Recurses up to the root before expanding, so each parent is already in the list when its
        /// children are inserted after it; nodes that are already expanded are left alone.
        /// </summary>
        private void ExpandPath(TreeComboBoxItem item)
        {
            if (item != null)
            {
                ExpandPath(item.ParentItem);
                if (item.CollapseState == CollapseState.Collapsed)
                {
                    ChangeTreeNodeState(item, true);
                }
            }
        }
        
        /// <summary>
        /// Returns null when nothing is selected or when the selection is not a TreeComboBoxItem.
        /// </summary>
        public string GetPath(Func<TreeComboBoxItem,string> pathAccessor)
        {
            if (TreeComboBoxControl.CurrentSelection is TreeComboBoxItem tcbi)
                return pathAccessor(tcbi);
            else
                return null;

        }

        public void SetPath(string partOfPath, Func<TreeComboBoxItem, string> pathAccessor)
        {
            // A snapshot of every item now in the list, including hidden descendants from earlier
            // expansions, used as the first search level.
            var currentPathElement = new List<TreeComboBoxItem>();
 
            foreach (TreeComboBoxItem item in TreeComboBoxControl.Items)
            {
                currentPathElement.Add(item);
            }

            SetPath(partOfPath,currentPathElement.ToArray(),pathAccessor);
        }

        private void SetPath(string partOfPath, TreeComboBoxItem[] currentPathElement, Func<TreeComboBoxItem, string> pathAccessor)
        {
            // Items without UserData, such as the default header, never match.
            TreeComboBoxItem[] children = currentPathElement.Where(x => x.UserData != null).ToArray();
            // An exact match anywhere on this level, taking the first in list order, wins before
            // any prefix test.
            var exactMatch = children.FirstOrDefault(x => partOfPath.Equals(pathAccessor(x), StringComparison.InvariantCultureIgnoreCase));
            if (exactMatch != null)
            {
                TreeComboBoxControl.SetSelectedItem(exactMatch);
                return;
            }
            foreach (TreeComboBoxItem child in children)
            {
                var displayText = pathAccessor(child);
                if( partOfPath.Equals(displayText, StringComparison.InvariantCultureIgnoreCase))
                {
                    TreeComboBoxControl.SetSelectedItem(child);
                } else if (partOfPath.StartsWith(pathAccessor(child), StringComparison.InvariantCultureIgnoreCase))
                {
                    ChangeTreeNodeState(child,true);
                    SetPath(partOfPath, child.Children.ToArray(),pathAccessor);
                    break;
                }

            }

        }

        private void ExpandButtonClicked(object sender, CollapseInfoEventArgs e)
        {
            var element = (TreeComboBoxItem)sender;
            // The click reports the state the node should move to; the sender must be the
            // TreeComboBoxItem whose button was clicked.
            ChangeTreeNodeState(element,e.NewState == CollapseState.Expanded);
        }

        private void ChangeTreeNodeState(TreeComboBoxItem treeItem, bool expanded)
        {
            // Children load only while the list is empty, so a node whose selector returned
            // nothing calls the selector again on each toggle.
            if (treeItem.HasChildren && treeItem.Children.Count == 0)
            {
                treeItem.Children = treeItem.ChildSelector(treeItem.UserData)
                    .Select(x => new TreeComboBoxItem()
                    {
                        DisplayText = treeItem.TextSelector(x),
                        IndentionLevel = treeItem.IndentionLevel + 1,
                        TextSelector = treeItem.TextSelector,
                        ChildSelector = treeItem.ChildSelector,
                        HasChildrenSelector = treeItem.HasChildrenSelector,
                        HasChildren = treeItem.HasChildrenSelector(x),
                        UserData = x,
                        ParentItem = treeItem
                    })
                    .OrderBy(x => x.DisplayText, StringComparer.InvariantCultureIgnoreCase).ToList();
                foreach (var child in treeItem.Children)
                {
                    child.ExpandButtonClicked += ExpandButtonClicked;
                }
            }
            // Children are inserted one after another right after the parent; currentPos advances
            // only for inserted children, and items already in the list from an earlier expansion
            // are skipped.
            var currentPos = TreeComboBoxControl.IndexOf(treeItem);
            if (expanded)
            {
                foreach (var child in treeItem.Children)
                {
                    if (TreeComboBoxControl.IndexOf(child) < 0)
                    {
                        TreeComboBoxControl.InsertItem(++currentPos, child);
                    }
                }
                // Shows the children and, through ShowRecursively, any deeper nodes that were left
                // expanded, so the subtree comes back as it was before collapsing.
                foreach (var child in treeItem.Children)
                {
                    ShowRecursively(child);
                }
                treeItem.CollapseState = CollapseState.Expanded;
            } else
            {
                // Collapsing only hides descendants and keeps their own CollapseState, so the
                // items stay in the list and IndexOf still finds them.
                foreach (var child in treeItem.Children)
                {
                    RemoveRecursively(child);
                }
                treeItem.CollapseState = CollapseState.Collapsed;

            }
        }

        private void ShowRecursively(TreeComboBoxItem item)
        {
            // Descends only through nodes marked Expanded, so the children of collapsed nodes stay
            // hidden.
            if (item.CollapseState == CollapseState.Expanded)
            {
                foreach (var child in item.Children)
                {
                    ShowRecursively(child);
                }
            }
            item.Visibility = Visibility.Visible;
        }

        private void RemoveRecursively(TreeComboBoxItem item)
        {
            // Hides the whole subtree regardless of each node's state.
            foreach (var child in item.Children)
            {
                RemoveRecursively(child);
            }
            item.Visibility = Visibility.Collapsed;
        }


    }
}
