/*
 * A tree combo box that lists the configured index folders as roots and fills in subfolders only
 * when the tree asks for a node's children. Each root comes from a folder in the saved settings.
 * It is labelled with its resolved virtual path and marked expandable by probing for any
 * subdirectory. The children callback stores what it loads in the node's Children, so after one
 * successful load the same node is not read from disk again.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IndexCommons.Models;
using Fenvalio.Properties;
using Settings = IndexCommons.Models.Settings;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// Interaktionslogik für LocationSelector.xaml
    /// </summary>
    public partial class LocationSelector : TreeComboBox
    {      

        public LocationSelector()
        {
            InitializeComponent();

            var config = Settings.Load();

            var rootItems =
                    config.FoldersToIndex
                    .Select(folder => {
                        // A folder that throws while being probed, for example because it no
                        // longer exists or cannot be read, becomes null here. It is filtered out
                        // below and does not appear as a root.
                        try {
                            return new FolderNodeInfo()
                            {
                                DisplayName = FolderConfigurationItem.ResolveVirtualPaths( folder.Folder),
                                FolderName = folder.Folder,
                                HasChildren = new DirectoryInfo(folder.Folder).EnumerateDirectories().Any()
                            };
                        }
                        catch { return null;  }
                     })
                    .Where(x => x != null).OrderBy(x => x.FolderName, System.StringComparer.InvariantCultureIgnoreCase).ToArray();

            SetRoots(FilterBar.FilterBar_AllItems, rootItems, 
                x => ((FolderNodeInfo)x).DisplayName, 
                (x) => {
                    var x2 = (FolderNodeInfo)x;

                    // lazy loading

                    if (x2.Children == null)
                    {
                        // If enumerating the folder throws, Children stays null and the callback
                        // returns null. The next request for this node tries again.
                        try
                        {
                            
                            string virtualFolderName = FolderConfigurationItem.ResolveVirtualPaths(x2.FolderName);
                            var di = new DirectoryInfo(x2.FolderName);
                            var newChildren = di.EnumerateDirectories().Select(x => {
                                try
                                {
                                    // The label is the child's resolved path with the parent's
                                    // resolved path cut off and separators trimmed, so parent
                                    // C:\Data and child C:\Data\Reports give Reports. This expects
                                    // the child's resolved path to begin with the parent's.
                                    return new FolderNodeInfo()
                                    {
                                        DisplayName = FolderConfigurationItem.ResolveVirtualPaths(x.FullName).Substring(virtualFolderName.Length).Trim(Path.DirectorySeparatorChar),
                                        FolderName = x.FullName,
                                        HasChildren = new DirectoryInfo(x.FullName).EnumerateDirectories().Any()
                                    };
                                }
                                catch { return null; }
                            }).Where(x => x != null);
                            x2.Children = newChildren.OrderBy(x => x.DisplayName, System.StringComparer.InvariantCultureIgnoreCase).ToArray();
                        }
                        catch { }
                    }

                    return x2.Children; 
                },
                x => ((FolderNodeInfo) x).HasChildren);
        }
    }

    public class FolderNodeInfo {
        public string FolderName { get; set; }
        public string DisplayName { get; set; }
        public FolderNodeInfo[] Children { get; set; }

        public bool HasChildren { get; set; }

        public FolderNodeInfo() {

        }

    }
}
