using IndexCommons.Models;
using System.Windows.Controls;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for AutomaticUpdatesSettings.xaml
    /// </summary>
    public partial class AutomaticUpdatesSettings: UserControl
    {
        /// <summary>
        /// Starts the control and sets checkbox
        /// </summary>
        public AutomaticUpdatesSettings()
        {
            InitializeComponent();
            // Only the stored update flag is read; the checkbox holds the state until
            // SaveUpdaterSettings is called.
            var collector = Settings.Load();
            CheckBox.IsChecked = collector.UseAutomaticUpdate;
        }

        /// <summary>
        /// Save automatic update settings
        /// </summary>
        public void SaveUpdaterSettings()
        {
            var settings = Settings.Load();
            // An indeterminate checkbox is saved as off.
            settings.UseAutomaticUpdate = CheckBox.IsChecked.GetValueOrDefault();
            settings.Save();
        }
    }
}
