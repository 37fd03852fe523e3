/*
 * Builds the checkbox tree of file types from FileTypeTree.GetMenuItems. Each rebuild passes a
 * fresh SelectionItems list along with ExtraFormats and ActiveFormats. Clicks on group nodes push
 * one new value to every descendant. PositiveItems and NegativeItems report only the leaf names
 * whose positive or negative flag is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IndexCommons.Models;
using IndexCommons.Parser;
using Fenvalio.Helper;

using Syncfusion.UI.Xaml.TreeView;

namespace Fenvalio
{
    public partial class FileTypeSettingsTree : UserControl
    {
        private ObservableCollection<FileTypeInfo> Items { get; set; }
        public List<FileTypeInfo> SelectionItems { get; set; }
        public FileTypeTree FileTypeTree { get; set; }
        public SelectionType Selection { get => FileTypeTree.Selection; set => FileTypeTree.Selection = value; }
        public double ButtonSize { get => buttonSize; set { buttonSize = value; } }
        public SettingsWindow SettingsWindow { get; set; }
        /// <summary>
        /// Group nodes are excluded, so only concrete file types are reported.
        /// </summary>
        public string[] PositiveItems { get => SelectionItems.Where(x => x.IsCheckedPositive == true && (x.Children == null || !x.Children.Any())).Select(x => x.FileTypeName).ToArray(); }
        public string[] NegativeItems { get => SelectionItems.Where(x => x.IsCheckedNegative == true && (x.Children == null || !x.Children.Any())).Select(x => x.FileTypeName).ToArray(); }

        private double buttonSize { get; set; } = 32;
        public FormatConfig[] ExtraFormats { get; set; } = null;
        public HashSet<string> ActiveFormats { get; set; } = null;
        public FileTypeSettingsTree()
        {
            InitializeComponent();
            FileTypeTree = new FileTypeTree();
            FileTypeTree.Selection = SelectionType.Checkbox;
            Loaded += BaseFileTypeSettings_Loaded;
            Unloaded += FileTypeSettings_Unloaded;
        }

        /// <summary>
        /// Keeps the checked names so that the next Loaded rebuild restores the same selection.
        /// </summary>
        private void FileTypeSettings_Unloaded(object sender, RoutedEventArgs e)
        {
            ActiveFormats = SelectionItems.Where(x => x.IsChecked.GetValueOrDefault()).Select(x => x.FileTypeName).ToHashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        }

        private void BaseFileTypeSettings_Loaded(object sender, RoutedEventArgs e)
        {
            FormatConfig[] defaultExtraFormats;
            // ExtraFormats already set by the owner, for example through ExtraFormatsProperty, are
            // kept and the default extras are discarded. NormalFormats is always reloaded.
            if (ExtraFormats != null)
            {
                (NormalFormats, defaultExtraFormats) = ParserInitialization.GetNormalAndExtraFormats();
            }
            else
            {
                (NormalFormats, ExtraFormats) = ParserInitialization.GetNormalAndExtraFormats();
            }
            UpdateTypeTree();
        }

        public FormatConfig[] NormalFormats { get; set; }

        /// <summary>
        /// The clicked element's Tag must hold a FileTypeInfo. Only nodes with children are handled
        /// here.
        /// </summary>
        private static void SetPropertyRecursive(object sender, Func<FileTypeInfo, bool?> accessor, Action<FileTypeInfo, bool?> setter)
        {
            var attachedControl = (FrameworkElement)sender;
            var t = attachedControl.Tag;
            if (t != null && t is FileTypeInfo)
            {
                var item = t as FileTypeInfo;
                if (item.Children != null && item.Children.Any())
                {
                    // The new value is the negation of the group's current derived state. A true
                    // group becomes all false. A false group, or an indeterminate one read as
                    // false, becomes all true.
                    item.SetRecursive(!(accessor(item).GetValueOrDefault()), (x, y) =>
                    {
                        setter(x, y);
                    });
                }
            }
        }

        private void CheckBoxClick(object sender, RoutedEventArgs e)
        {
            SetPropertyRecursive(sender, x => x.IsChecked, (x, y) => { x.IsChecked = y; });
        }
        private void PositiveClick(object sender, RoutedEventArgs e)
        {
            // Setting positive to true clears negative on the same node, keeping the two
            // exclusive. Setting it to false leaves negative unchanged.
            SetPropertyRecursive(sender, x => x.IsCheckedPositive, (x, y) => { x.IsCheckedPositive = y; if (y == true) x.IsCheckedNegative = false; });
        }
        private void NegativeClick(object sender, RoutedEventArgs e)
        {
            SetPropertyRecursive(sender, x => x.IsCheckedNegative, (x, y) => { x.IsCheckedNegative = y; if (y == true) x.IsCheckedPositive = false; });
        }
        public void UpdateTypeTree()
        {
            // Replacing the list makes any reference held from before a rebuild go stale.
            // FileTypeSettings reads it through a property each time.
            SelectionItems = new List<FileTypeInfo>();
            Items = FileTypeTree.GetMenuItems(SelectionItems, false, ExtraFormats, ActiveFormats);
            FileTypeSelectionTreeView.ItemsSource = Items;

        }

        public class UpdateTreesEventArgs : RoutedEventArgs
        {
            public FormatConfig[] ExtraFormats { get; set; }
        }
    }
}
