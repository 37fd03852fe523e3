/*
 * Lists the folders to index as FolderConfigurationItem rows built from saved settings, and writes
 * them back on request. New rows come from the folder picker dialog, and each row's DeleteItem
 * event removes the row whose display path matches.
 */
using IndexCommons.Models;
using Fenvalio.BasicControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{

    public partial class FolderSetting : UserControl
    {
        private double buttonSize = 40 / 1.5;
        public double ButtonSize 
        { 
            get 
            { 
                return buttonSize; 
            } 
            set 
            { 
                buttonSize = value;
                // Each row gets the raw value and applies its own scaling. Rows created in the
                // constructor keep their default size until this setter runs.
                foreach(FolderConfigurationItem item in ResultListStackPanel.Items)
                {
                    item.ButtonSize = buttonSize;
                }

            } 
        }
        

        public FolderSetting()
        {
            InitializeComponent();
            var settings = Settings.Load();
            foreach (var entry in settings.FoldersToIndex)
            {
                var it = new FolderConfigurationItem(entry.Folder, entry.PlusExtensions, entry.MinusExtensions, this);
                it.DeleteItem += Item_DeleteItem;
                ResultListStackPanel.Items.Add(it);
            }

        }

        public SettingsWindow SettingsWindow { get; set; }

        public void SaveFolderSettings()
        {
            // Settings are reloaded and the folder list is fully replaced, so the saved order and
            // content match the rows. Each row's FullPath, not its display name, is stored.
            var settings = Settings.Load();
            settings.FoldersToIndex.Clear();
            foreach(FolderConfigurationItem item in ResultListStackPanel.Items)
            {
                settings.FoldersToIndex.Add(new FolderWithSettings(item.FullPath) { MinusExtensions = item.NegativeExtensions, PlusExtensions = item.PositiveExtensions });
            }
            settings.Save();
        }

        private void AddNewFolderButton(object sender, RoutedEventArgs e)
        {
            var result = new FolderSelectorWindow();
            bool? dialogRes = result.ShowDialog();
            if (dialogRes.HasValue && dialogRes.Value)
            {
                // A new row starts with empty extension arrays, which hides both icons, and takes
                // the current button size.
                var newFolderInfo = new FolderConfigurationItem(result.FolderInfo.FullPath.FullName, new string[0], new string[0],this);
                newFolderInfo.DeleteItem += Item_DeleteItem;
                newFolderInfo.ButtonSize = buttonSize;
                ResultListStackPanel.Items.Add(newFolderInfo);
            }
        }

        private void Item_DeleteItem(object sender, RoutedEventArgs e)
        {
            foreach(FolderConfigurationItem item in ResultListStackPanel.Items)
            {
                // Only the first row whose display path matches, ignoring case, is removed. The
                // break also leaves the loop before the changed collection is enumerated again.
                if(item.FolderName.Equals(sender as string, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    ResultListStackPanel.Items.Remove(item);
                    break;
                }
            }
        }
    }
}
