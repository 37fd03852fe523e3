/*
 * Builds a three-level checkable tree for format selection: category nodes, file-type nodes under
 * each category, and one leaf per file extension under each type. GetMenuItems walks the
 * FileCategory values and calls GetFileTypeItems, which calls GetFileExtensionItems, and
 * CreateFileTypeInfo creates each node and appends it to its parent's list. Leaves take their
 * checked states from the active-format set and from PositiveList and NegativeList, which must be
 * set before the call. Each leaf is also appended to the caller's flat selectionItems list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using IndexCommons.Models;
using Syncfusion.Data.Extensions;
using System.Windows;
using IndexCommons.Parser;

namespace Fenvalio.Helper
{
    public class FileTypeTree
    {
        /// <summary>
        /// Copied into every node's IsPositiveNegative when the node is created, so set it before
        /// calling GetMenuItems.
        /// </summary>
        public SelectionType Selection { get; set;  }

        /// <summary>
        /// Item1 maps each extension to its parser and supplies the non-text leaves; Item2 is the
        /// set of extensions treated as active when no activeFormats is passed.
        /// </summary>
        private (Dictionary<string, IFileParser>, HashSet<string>) Parsers = ParserInitialization.CreateAllFormatsWithParserConfiguration();

        /// <summary>
        /// List of positive file extensions
        /// </summary>
        public string[] PositiveList { get; set; } = [];

        /// <summary>
        /// List of negative file extensions
        /// </summary>
        public string[] NegativeList { get; set; } = [];

        /// <summary>
        /// Returns only the category nodes, with their descendants under Children. selectionItems
        /// is filled as a side effect, so pass an empty list to get just this call's leaves.
        /// </summary>
        public ObservableCollection<FileTypeInfo> GetMenuItems(List<FileTypeInfo> selectionItems, bool removeCompressedFileTypes = false, FormatConfig[] extraFormats = null, HashSet<string> activeFormats = null)
        {
            var fileCategories = Enum.GetValues(typeof(FileCategory));
            var result = new ObservableCollection<FileTypeInfo>();
            var menuItemIndex = new List<object>();

            foreach (FileCategory category in fileCategories)
            {
                // Skipping Compressed also drops all its types and extensions, so none of them
                // reach selectionItems.
                if (removeCompressedFileTypes && category == FileCategory.Compressed)
                    continue;

                var categoryName = category.ToString();
                var localized = Properties.Settings.ResourceManager.GetString($"Settings_{categoryName}");
                var (children, items) = GetFileTypeItems(category, category.ToString(), selectionItems, extraFormats, activeFormats);
                menuItemIndex.AddRange(items);
                // Category nodes get an empty parent path, so their FileTypePath is just the
                // category name.
                var menuItem = CreateFileTypeInfo(result, localized, category, "", children, this.Selection);
                menuItem.SetParentToChildren();
            }

            return result;
        }

        private (ObservableCollection<FileTypeInfo>, List<object>) GetFileTypeItems(FileCategory category, string parentPath, List<FileTypeInfo> selectionItems, FormatConfig[] extraFormats = null, HashSet<string> activeFormats = null)
        {
            // A type is listed under a category only through this mapper; a type with no entry
            // here never appears.
            var fileTypes = ParserInitialization.TypeToCategoryMapper
                                                .Where(x => x.Value == category)
                                                .Select(x => x.Key)
                                                .ToArray();

            var obCol = new ObservableCollection<FileTypeInfo>();
            var menuItemIndex = new List<object>();
            foreach (var fileType in fileTypes)
            {
                var fileTypeName = fileType.ToString();
                var localized = Properties.Settings.ResourceManager.GetString($"Settings_{fileTypeName}");
                // Leaf paths extend the type's path, e.g. category X and type Y give X\\Y\\TXT.
                var (children, items) = GetFileExtensionItems(fileType, $"{parentPath}\\{fileType.ToString()}", selectionItems, extraFormats, activeFormats);
                menuItemIndex.AddRange(items);
                var menuItem = CreateFileTypeInfo(obCol, localized, fileType, parentPath, children, this.Selection);
                menuItem.IsCheckedPositive = false;
                menuItem.IsCheckedNegative = false;
                menuItem.SetParentToChildren();
            }

            // Nodes are sorted only here, by display name ignoring case; selectionItems keeps
            // creation order.
            return (obCol.OrderBy(x => x.FileTypeName, StringComparer.InvariantCultureIgnoreCase).ToObservableCollection(), menuItemIndex);
        }

        private (ObservableCollection<FileTypeInfo>, List<object>) GetFileExtensionItems(FileType type, string parentPath, List<FileTypeInfo> selectionItems, FormatConfig[] extraFormats = null, HashSet<string> activeFormats = null)
        {
            IEnumerable<(string FileType, ApplicationType ApplicationType)> fileTypes;
            var menuItemIndex = new List<object>();
            var obCol = new ObservableCollection<FileTypeInfo>();

            // Get active formats defaults to everything
            var actFormats = activeFormats?.ToHashSet(StringComparer.InvariantCultureIgnoreCase);
            // A given activeFormats is copied with a case-insensitive comparer, so "mp3" matches
            // leaf MP3; without it every extension known to the parsers is active.
            actFormats ??= Parsers.Item2;

            // Special case for Text
            if (type == FileType.Text && extraFormats != null)
            {
                // With extraFormats, Text leaves are exactly the configured extensions upper-cased
                // plus TXT and README, with no application type; parsers for Text are ignored
                // here.
                fileTypes = extraFormats.Select(x => x.Extension.ToUpper()).Concat(["TXT", "README"]).Select(x => (x, ApplicationType.Unspecified));
            }
            else
            {
                fileTypes = Parsers.Item1.Where(x => x.Value.FileParserType == type)
                                         .Select(x => (x.Key.ToUpper(), x.Value.ApplicationType));
            }

            foreach (var ft in fileTypes)
            {
                // Create file type item and add to selection items
                var fileTypeName = ft.FileType;
                // Leaves have no children and go both into the type's list and into
                // selectionItems.
                var menuItem = CreateFileTypeInfo(obCol, fileTypeName, fileTypeName, parentPath, [], this.Selection);
                menuItem.IsChecked = actFormats.Contains(ft.FileType);
                menuItem.IsCheckedPositive = PositiveList.Contains(ft.FileType, StringComparer.InvariantCultureIgnoreCase);
                menuItem.IsCheckedNegative = NegativeList.Contains(ft.FileType, StringComparer.InvariantCultureIgnoreCase);
                menuItem.ApplicationType = ft.ApplicationType;
                selectionItems.Add(menuItem);
            }
            return (obCol.OrderBy(x => x.FileTypeName, StringComparer.InvariantCultureIgnoreCase).ToObservableCollection(), menuItemIndex);
        }

        public static FileTypeInfo CreateFileTypeInfo(ObservableCollection<FileTypeInfo> list, string name, object fileType, string parentPath, ObservableCollection<FileTypeInfo> children, SelectionType selection)
        {
            try
            {
                var newItem = new FileTypeInfo()
                {
                    FileTypeName = name,
                    FileTypePath = $"{parentPath}{(string.IsNullOrWhiteSpace(parentPath) ? "" : "\\")}{fileType.ToString()}",
                    Children = children,
                    IsPositiveNegative = selection == SelectionType.PositiveNegative,
                    FileType = fileType
                };
                list.Add(newItem);
                return newItem;
            }
            catch
            {
                // Any exception, such as from a null fileType, yields null and leaves the list
                // unchanged.
                return null;
            }
        }
    }
}
