/*
 * Settings page for file types, whose tree state lives in the nested TypeTree control; most
 * properties here simply forward to it. SaveFileTypeSettings merges the tree's current items and
 * check states into the stored format list. ConfigureTextFileTypes edits the list of extra text
 * extensions in a dialog and then rebuilds the tree. ActiveFormats is taken from the current
 * checks before each rebuild, so the rebuild starts from the user's present choices.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Fenvalio.Helper;
using IndexCommons.Models;


namespace Fenvalio
{
    public partial class FileTypeSettings : UserControl
    {

        private List<FileTypeInfo> SelectionItems { get => TypeTree.SelectionItems; set => TypeTree.SelectionItems = value; }
        public double ButtonSize { get => buttonSize; set { buttonSize = value; } }
        public SettingsWindow SettingsWindow { get => TypeTree.SettingsWindow; set => TypeTree.SettingsWindow = value; }
        public string[] PositiveItems { get => TypeTree.PositiveItems; }
        public string[] NegativeItems { get => TypeTree.NegativeItems; }
        public bool LibreOfficeIsNotInstalled { get => !(IndexCommons.Utils.LibreOfficeConverter.IsLibreOfficeAvailable); }
        /// <summary>
        /// Private backing property for ButtonSize, with a default of 32. The value is passed on to
        /// the dialog opened by ConfigureTextFileTypes.
        /// </summary>
        private double buttonSize { get; set; } = 32;
        public FileTypeSettings()
        {
            InitializeComponent();
            Loaded += BaseFileTypeSettings_Loaded;
            // Binds the XAML to this control's own properties, such as ButtonSize and
            // LibreOfficeIsNotInstalled.
            DataContext = this;
        }

        private void BaseFileTypeSettings_Loaded(object sender, RoutedEventArgs e)
        {
            FileTypeSettingInformation.Text = Properties.Settings.Settings_FileTypeInformation;
        }

        private FormatConfig[] NormalFormats { get => TypeTree.NormalFormats; set => TypeTree.NormalFormats = value; }
        private FormatConfig[] ExtraFormats { get => TypeTree.ExtraFormats; set => TypeTree.ExtraFormats = value; }
        private HashSet<string> ActiveFormats { get => TypeTree.ActiveFormats; set => TypeTree.ActiveFormats = value; }

        public void SaveFileTypeSettings()
        {
            // A page that was never shown has no tree; the stored formats stay as they are.
            if (SelectionItems == null) return;
            Settings settings = Settings.Load();
            // All extension sets here ignore case. For example, stored {pdf, txt} and tree {PDF,
            // md} keep pdf, drop txt and append a new entry for md.
            var settingsExtensions = settings.FormatConfig.Select(x => x.Extension).ToHashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var currentExtensions = SelectionItems.Select((x) => (string)x.FileType).ToHashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var missingExtensions = currentExtensions.Where(x => !settingsExtensions.Contains(x));
            var missingFormatConfig = SelectionItems.Where(x => missingExtensions.Contains((string)x.FileType));
            settings.FormatConfig = settings.FormatConfig.Where(x => currentExtensions.Contains(x.Extension)).Concat(missingFormatConfig.Select(x => ConvertToFormatConfig(x))).ToList();
            foreach (var setting in settings.FormatConfig)
            {
                // The match is made on FileTypeName, while the merge above uses FileType. Configs
                // without a matching item keep their previous Active value.
                var selected = SelectionItems.FirstOrDefault(x => x.FileTypeName.Equals(setting.Extension, StringComparison.InvariantCultureIgnoreCase));
                if (selected != null)
                {
                    setting.Active = selected.IsChecked.GetValueOrDefault();
                }
            }
            settings.Save();
        }
        private FormatConfig ConvertToFormatConfig(FileTypeInfo fti)
        {
            // New entries take their Active flag from the node's check state, with indeterminate
            // counted as false. The fixed 20000 matches the value used for added extra formats.
            return new FormatConfig((string)fti.FileType, 20000, fti.IsChecked.GetValueOrDefault());
        }
        public FormatConfig[] ExtraFormatsProperty { get => ExtraFormats; set => ExtraFormats = value; }
        public HashSet<string> ActiveFormatsProperty { get => ActiveFormats; set => ActiveFormats = value; }
        private void ConfigureTextFileTypes(object sender, RoutedEventArgs e)
        {
            TextFileTypesWindow window = new();
            window.FileExtensions = ExtraFormats.Select(x => x.Extension).ToList();
            window.AllCurrentFileExtensions = SelectionItems.Select(x => (string)x.FileType).ToList();
            window.ButtonSize = buttonSize;
            // Records the current checks before the dialog opens, so a rebuild keeps them. This
            // happens even if the dialog is cancelled.
            ActiveFormats = SelectionItems.Where(x => x.IsChecked.GetValueOrDefault()).Select(x => x.FileTypeName).ToHashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var dialogResult = window.ShowDialog();
            // ShowDialog returns a bool?, where null or false means cancelled, and then nothing
            // else changes.
            if (dialogResult != null && dialogResult.Value)
            {
                // Unlike the other sets in this class, these two compare case-sensitively. For
                // example, ExtraFormats {log, ini} and a dialog result {log, cfg} drop ini and
                // append cfg as active.
                var currentExtensions = ExtraFormats.Select(x => x.Extension).ToHashSet<string>();
                var selectedExtensions = window.FileExtensions.ToHashSet<string>();
                var addedExtensions = window.FileExtensions.Where(x => !currentExtensions.Contains(x)).ToArray();
                var addedFormats = addedExtensions.Select(x => new FormatConfig(x, 20_000, true));
                ExtraFormats = ExtraFormats.Where(x => selectedExtensions.Contains(x.Extension)).Concat(addedFormats).ToArray();
                // Added extensions join ActiveFormats, which GetMenuItems receives when the tree
                // is rebuilt.
                ActiveFormats = ActiveFormats.Concat(addedFormats.Select(y => y.Extension)).Distinct<string>(StringComparer.InvariantCultureIgnoreCase).ToHashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                TypeTree.UpdateTypeTree();
            }
        }

    }

}
