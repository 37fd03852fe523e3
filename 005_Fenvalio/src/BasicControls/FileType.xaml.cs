using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IndexCommons.Models;
using Fenvalio.Helper;
using Fenvalio.Properties;
using Settings = IndexCommons.Models.Settings;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// Interaktionslogik für FileType.xaml
    /// </summary>
    public partial class FileType : TreeComboBox
    {
        public FileType() {
            InitializeComponent();

            
            var supportedFileTypeTree = GetSupportedFileTypeTree();

            // Each node is cast to FileTypeInfo, so the tree must hold only FileTypeInfo items.
            SetRoots(FilterBar.FilterBar_AllItems, supportedFileTypeTree, 
                x => ((FileTypeInfo)x).FileTypeName, 
                x => ((FileTypeInfo)x).Children, 
                x => ((FileTypeInfo)x).Children.Any());
            
        }

        /// <summary>
        /// Returns the extensions of checked FolderInfo object and their children for a folder.
        /// Calling this method assumes that the checkboxes of folders were not changed afterwards!
        /// </summary>
        /// <returns></returns>
        public string[] GetExtensionsForFileType(string partOfPath){
            if (partOfPath == null) return Array.Empty<string>();
            // Builds a fresh tree from the settings on each call, so checkbox changes made in the
            // combo box are not taken into account.
            var supportedFileTypeTree = GetSupportedFileTypeTree();
            return GetCheckedPath(supportedFileTypeTree, partOfPath);

        }

        private string[] GetCheckedPath(List<FileTypeInfo> forest, string partOfPath) {
            // Longest paths are tried first so that a more specific root wins over a shorter one
            // that is also a prefix of the given path.
            var roots = forest.OrderByDescending(x => x.FileTypePath.Length).ToArray();
            foreach (var root in roots) {
                if (partOfPath.Equals(root.FileTypePath, StringComparison.InvariantCultureIgnoreCase) )
                {
                    return GetAllLinearChildren(root);
                }
                // A prefix match goes down into the children, which are sorted again at the next
                // level; if no node matches, the result is empty.
                if (partOfPath.StartsWith(root.FileTypePath, StringComparison.InvariantCultureIgnoreCase)) {
                    
                    return GetCheckedPath(root.Children.ToList(), partOfPath);
                }
            }
            return Array.Empty<string>();
        }

        private string[] GetAllLinearChildren(FileTypeInfo a)
        {
            // Leaves give their own name, and inner nodes give the flattened leaves of all their
            // children.
            if (a.Children == null || !a.Children.Any())
            {
                return new[] { a.FileTypeName };
            }
            else
            {
                return a.Children.SelectMany(x => GetAllLinearChildren(x)).ToArray();
            }
        }

        /// <summary>
        /// Get all checked path. The root always represents sum all children.
        /// So it might not appear in the return value.
        /// </summary>
        /// <returns></returns>
        List<FileTypeInfo> GetSupportedFileTypeTree() {
            var settings = Settings.Load();
            // Extensions are merged over all indexed folders, and duplicates are removed.
            var extensions = settings.FoldersToIndex.SelectMany(x => x.PlusExtensions).Distinct().ToArray();
            var res = new List<FileTypeInfo>();
            
            var fileTypeTree = new FileTypeTree();
            fileTypeTree.PositiveList = extensions;
            var roots = fileTypeTree.GetMenuItems(res, true, null, null);

            var rootsFiltered = new List<FileTypeInfo>();
            foreach (var fileTypeInfo in roots)
            {
                //filter unused branches
                if (FilterUnusedFileTypes(fileTypeInfo, false))
                {
                    rootsFiltered.Add(fileTypeInfo);
                }
            }
            
            return rootsFiltered;    
        }

        private bool FilterUnusedFileTypes(FileTypeInfo f, bool superordinateChecked)
        {
            //checked means: The category is not hidden by this filter

            if (superordinateChecked) return true; //if the parent is already checked, then the predecessors are not removed

            bool hasChildInPath = false;
            // Nullable flags: only an explicit true counts as checked.
            var selfChecked = f.IsCheckedPositive == true || f.IsChecked == true;

            if (f.Children?.Any() == true)
            {
                
                // Iterates over a copy because pruned children are removed from the live
                // collection during the loop.
                var children = f.Children.ToList();
                foreach (var child in children)
                {
                    var childInPath = FilterUnusedFileTypes(child, selfChecked || superordinateChecked);
                    if (!childInPath) f.Children.Remove(child); //filter unused branches

                    hasChildInPath |= childInPath; //at least one child makes the whole branch necessary
                }
            }

            return selfChecked | hasChildInPath; //keep node if it is checked itself or has a child that is checked
        }
    }
}
