/*
 * Presents a folder tree that loads on demand, for picking folders to index, with special folders
 * and then drive roots as top-level nodes. Child nodes are built only when a node is expanded: a
 * background task reads the subfolders, and the results are handed back to the UI thread through
 * the dispatcher. Checked nodes collect in CheckedStates, and SelectedFolders reduces them to the
 * outermost folders, marking special roots with a prefix. FolderInfo is the bindable node model,
 * and its HasChildNodes flag decides whether a node can be expanded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Syncfusion.UI.Xaml.TreeView;
using Syncfusion.UI.Xaml.TreeView.Engine;
using System.Threading.Tasks;
using System.Linq;
using Fenvalio.Properties;

namespace Fenvalio
{
    public partial class FolderSelector : UserControl
    {
        /// <summary>
        /// Pairs each real special-folder path with its localized display name. The same list feeds
        /// the tree roots here and the prefix replacement in
        /// FolderConfigurationItem.ResolveVirtualPaths.
        /// </summary>
        public static List<KeyValuePair<string, string>> SpecialFolders = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>(Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), Properties.Resources.Resources_Desktop),
            new KeyValuePair<string, string>(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Properties.Resources.Resources_UserProfile),
            new KeyValuePair<string, string>(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Properties.Resources.Resources_MyDocuments),
            new KeyValuePair<string, string>(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Properties.Resources.Resources_MyMusic),
            new KeyValuePair<string, string>(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), Properties.Resources.Resources_MyPictures),
            new KeyValuePair<string, string>(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), Properties.Resources.Resources_MyVideos)
        };
        private TreeViewNode CurrentNode { get; set; }
        private ICommand TreeViewOnDemandCommand { get; set; }
        /// <summary>
        /// Bound as the tree's CheckedItems, so the tree adds and removes the contents of checked
        /// nodes here, and SelectedFolders reads them.
        /// </summary>
        private ObservableCollection<object> CheckedStates { get; set; }
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
        public FolderSelector()
        {
            InitializeComponent();
            CheckedStates = new ObservableCollection<object>();
            TreeViewOnDemandCommand = new DelegateCommand(ExecuteOnDemandLoading, CanExecuteOnDemandLoading);
            FolderSelectionTreeView.LoadOnDemandCommand = TreeViewOnDemandCommand;
            FolderSelectionTreeView.ExpandActionTrigger = ExpandActionTrigger.Node;
            FolderSelectionTreeView.CheckedItems = CheckedStates;            
            FolderSelectionTreeView.ItemsSource = GetMenuItems();
            FolderSelectionTreeView.SelectionChanged += FolderSelectionTreeView_SelectionChanged;
        }

        private void FolderSelectionTreeView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(sender, e);
        }

        public FolderInfo SelectedItem
        {
            get
            {
                // Null when nothing is selected or when the selection is not a FolderInfo.
                return FolderSelectionTreeView.SelectedItem as FolderInfo;
            }
        }

        /// <summary>
        /// The string representation of the selected folders which are seperated by a ','.
        ///
        /// Example: 'Windows, special:User_Profile' or 'D:\' or 'D:\,C:\'
        /// </summary>        
        public string SelFol
        {
            get
            {
                return string.Join(", ", SelectedFolders);
            }
        }

        /// <summary>
        /// Maps the selected folders to a string array, that also includes the special folders.
        /// </summary>
        public string[] SelectedFolders
        {
            get
            {
                List<string> list = new List<string>();
                // Grouping by IsSpecial keeps the "special:" prefix consistent within a group, so
                // entries from different groups never suppress each other. Groups appear in the
                // order their first member was checked.
                var mapedList = CheckedStates.Select(x => x as FolderInfo).GroupBy(x => x.IsSpecial);
                foreach(var folderGroup in mapedList)
                {
                    // Sorting by path length puts parents before their descendants, so the
                    // containment check below only needs to look back at entries already added.
                    var folders = folderGroup.OrderBy(x => x.FullPath.FullName.Length);
                    string pathPrefix = "";
                    if (folderGroup.Key) { pathPrefix = "special:"; }
                    foreach(var folderToAnalyse in folders)
                    {
                        string folder = pathPrefix + folderToAnalyse.FullPath.FullName;
                        // A folder is skipped when it equals an earlier entry or lies beneath one.
                        // With D:\ and D:\Data checked, D:\ is added, then D:\Data starts with D:\
                        // and is dropped; TrimEnd stops the separator from being doubled for
                        // roots.
                        if (!list.Any(x => folder.Equals(x, StringComparison.InvariantCultureIgnoreCase) || folder.StartsWith(x.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))) list.Add(folder);
                    }

                }                
                var output = list.ToArray();
                return output;
            }
        }

        /// <summary>
        /// Expansion is allowed only for nodes whose FolderInfo found at least one subdirectory
        /// when it was created.
        /// </summary>
        private bool CanExecuteOnDemandLoading(object sender)
        {
            //If the FolderInfo.HasChildNode is true then only return true so that the node gets expanded
            bool hasChildNodes = ((sender as TreeViewNode).Content as FolderInfo).HasChildNodes;
            if (hasChildNodes)
                return true;
            else
                return false;
        }
        private void ExecuteOnDemandLoading(object obj)
        {
            TreeViewNode node = obj as TreeViewNode;

            //Load children in node
            if (node.ChildNodes.Count > 0)
            {
                node.IsExpanded = true;
            }
            else
            {
                node.ShowExpanderAnimation = true;
                var folderBase = (node.Content as FolderInfo).FullPath;
                // Directory reads run on a worker thread so the UI stays responsive. The node and
                // tree are touched only inside the dispatcher callback, back on the UI thread at
                // ApplicationIdle priority.
                Task.Run(() =>
                {
                    var items = GetSubFolders(folderBase);               
                    FolderSelectionTreeView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        node.PopulateChildNodes(items);
                        // The node stays collapsed when no readable subfolder was found, and the
                        // expander animation is switched off in either case.
                        if (items.Count() > 0) node.IsExpanded = true;
                        node.ShowExpanderAnimation = false;
                    }));
                });                
            }
        }
        /// <summary>
        /// Any exception while opening or probing the folder, such as a missing folder or denied
        /// access, leaves it out of the list.
        /// </summary>
        private void CreateFolderInfo(ObservableCollection<FolderInfo> list, string name, string folder)
        {
            try
            {
                var no = new DirectoryInfo(folder);
                // EnumerateDirectories().Any() stops at the first entry, so probing stays cheap
                // even for large folders.
                FolderInfo fi = new FolderInfo()
                {
                    FolderName = name,
                    IsSpecial = true,
                    FullPath = no,
                    HasChildNodes = no.EnumerateDirectories().Any()
                };
                list.Add(fi);
            }
            catch { }
        }
        private ObservableCollection<FolderInfo> GetMenuItems() 
        {
            ObservableCollection<FolderInfo> MenuItems = new ObservableCollection<FolderInfo>();
            // Special folders come first, in SpecialFolders order, then every drive whose root can
            // be probed. A drive that throws, for example one that is not ready, is skipped.
            foreach(var special in SpecialFolders)
            {
                CreateFolderInfo(MenuItems, special.Value, special.Key);
            }
            var drives = DriveInfo.GetDrives();
            
            foreach (var specDrive in drives)
            {
                try
                {
                    FolderInfo fi = new FolderInfo()
                    {
                        FolderName = specDrive.Name,
                        IsSpecial = false,
                        FullPath = specDrive.RootDirectory,
                        HasChildNodes = specDrive.RootDirectory.EnumerateDirectories().Any()
                    };
                    MenuItems.Add(fi);
                }
                catch { }
            }
            return MenuItems;
        }
        public IEnumerable<FolderInfo> GetSubFolders(DirectoryInfo fullPath)
        {
            var directory = fullPath.GetDirectories();
            ObservableCollection<FolderInfo> files = new ObservableCollection<FolderInfo>();
            // A subfolder whose own probe throws is left out, and the others are still returned.
            foreach (var item in directory)
            {
                try
                {
                    // IsSpecial is never set for subfolders, so SelectedFolders reports a checked
                    // folder beneath a special root as a plain path without the prefix.
                    FolderInfo fi = new FolderInfo()
                    {
                        FolderName = item.Name,
                        FullPath = item,
                        HasChildNodes = item.EnumerateDirectories().Any()
                    };
                    files.Add(fi);
                }
                catch { }
            }
            return files;
        }
    }
    /// <summary>
    /// Each setter raises PropertyChanged with its own property name so the bound tree refreshes.
    /// </summary>
    public class FolderInfo : NotificationObject
    {
        private string folderName;
        private DirectoryInfo fullPath;
        private bool isSpecial;
        private bool hasChildNodes;
        public string FolderName
        {
            get
            {
                return folderName;
            }
            set
            {
                folderName = value;
                this.RaisePropertyChanged("FolderName");
            }
        }

        public DirectoryInfo FullPath
        {
            get
            {
                return fullPath;
            }
            set
            {
                fullPath = value;
                this.RaisePropertyChanged("FullPath");
            }
        }
        public bool IsSpecial
        {
            get { return isSpecial; }
            set 
            { 
                isSpecial = value;
                this.RaisePropertyChanged("IsSpecial");
            }
        }        
        public bool HasChildNodes
        {
            get { return hasChildNodes; }
            set 
            { 
                hasChildNodes = value;
                this.RaisePropertyChanged("HasChildNodes");
            }
        }        
    }
}
