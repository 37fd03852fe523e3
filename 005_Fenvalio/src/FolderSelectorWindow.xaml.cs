/*
 * Modal dialog around a FolderSelector. It takes its font size from saved settings, mirrors its
 * layout for right-to-left UI cultures, and enables the add button once the tree selection first
 * changes. The chosen FolderInfo is available to the caller after the dialog returns true.
 */
using IndexCommons.Models;
using System.Threading;
using System.Windows;
using Syncfusion.UI.Xaml.TreeView;
namespace Fenvalio
{
    public partial class FolderSelectorWindow : Window
    {
        public FolderSelectorWindow()
        {
            
            InitializeComponent();
            FolderTree.SelectionChanged += FolderTree_SelectionChanged;
            var settings = Settings.Load();
            FontSize = settings.FontSize;
            FolderSelectionGrid.FlowDirection = Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        private void FolderTree_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {                                 
            AddFolderButton.IsEnabled = true;                
        }


        private void Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public FolderInfo FolderInfo { get; private set; }
        /// <summary>
        /// Closes the window, optionally sets the FolderInfo (to the currently selected folder), sets the DiaglogResult
        /// </summary>   
        private void AddFolder(object sender, RoutedEventArgs e)
        {
            // DialogResult and FolderInfo are set only when a tree item is selected. Otherwise the
            // window just closes and FolderInfo stays null, so callers check the dialog result
            // first.
            if(FolderTree.SelectedItem != null)
            {
                DialogResult = true;
                FolderInfo = FolderTree.SelectedItem;
            }
            Close();
        }
    }
}
