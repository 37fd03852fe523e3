using IndexCommons.Models;
using Fenvalio.SettingWindows;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
    public partial class SettingsWindow : Window
    {
        // provides easier access to the buttons than using Tags. For setting the size.
        public double ButtonSize
        {
            get
            { return buttonSize; }
            set
            { buttonSize = value; 
              // Tags and Pipe split strings is error prone. So just give away our buttonsize setting to the sub pages.
              Folders.ButtonSize = buttonSize; 
              FileTypes.ButtonSize = buttonSize;
              FileTypes.SettingsWindow = this;
              Folders.SettingsWindow = this;
            }
        }
        public FormatConfig[] ExtraFormats
        { get { return FileTypes.ExtraFormatsProperty; } }
        public HashSet<string> ActiveFormats
        { get { return FileTypes.ActiveFormatsProperty; } }

        private double buttonSize { get; set; } = 32;

        // Set the size of the Window.
        public SettingsWindow()
        {
            InitializeComponent();
            Settings setting = Settings.Load();
            // Scale the windows size for nice windows with any font size.
            double scale = setting.FontSize / FontSize;
            FontSize = setting.FontSize;
            Height = 600 * scale;
            Width = 800 * scale;
            if (Height < 600) Height = 600;
            if (Width < 800) Width = 800;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SettingsGrid.FlowDirection = Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // -1 is accepted and leaves no tab selected; anything out of range keeps the XAML
            // default.
            if (setting.LastTabIndex >= -1 && setting.LastTabIndex < TabCtrl.Items.Count)
                TabCtrl.SelectedIndex = setting.LastTabIndex;
        }

        private void SaveAllSettings(object sender, RoutedEventArgs e)
        {
            Settings settings = Settings.Load();
            // Read before the pages save so a language change made on any page can be detected
            // afterwards.
            string origLang = settings.UILanguage;
            // Each page loads, edits and saves the settings itself, so they run one after another
            // and the window reloads afterwards instead of reusing its older copy, which would
            // overwrite their changes.
            FileTypes.SaveFileTypeSettings();
            Folders.SaveFolderSettings();
            Accessibility.SaveAccessibilitySettings();
            Search.SaveSearchSettings();
            Indexer.SaveIndexerSettings();
            Updates.SaveUpdaterSettings();
            SummaryChat.SaveAISettings();
            settings = Settings.Load();
            settings.LastTabIndex = TabCtrl.SelectedIndex;
            settings.Save();
            if (origLang != settings.UILanguage)
            {
                // you can't change language during running programm. So the user have to restart to take 
                // effekt. So warn him about it.
                WarningLanguageRestart warn = new WarningLanguageRestart();
                warn.Owner = this;
                warn.ShowDialog();
            }
            Close();
        }
        private void Cancel(object sender, RoutedEventArgs e)
        {
            Settings settings = Settings.Load();
            // The tab position is kept even when the other changes are discarded.
            settings.LastTabIndex = TabCtrl.SelectedIndex;
            settings.Save();
            Close();
        }
    }
}
