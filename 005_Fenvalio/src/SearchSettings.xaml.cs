/*
 * Loads search preferences into check boxes and two combo boxes, and SaveSearchSettings writes
 * them back into freshly loaded Settings. The results-per-page list holds display strings with
 * dots as thousands separators. The constructor therefore maps the stored number to its string,
 * and saving strips the dots before parsing. The examples list puts the no-example entry at index
 * 0, so the selected index equals the number of examples and is stored as is.
 */
using IndexCommons.Models;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
    /// <summary>
    /// Interaktionslogik für SearchSettings.xaml
    /// </summary>
    public partial class SearchSettings : UserControl
    {
        public SearchSettings()
        {
            InitializeComponent();
            Settings setting = Settings.Load();
            CheckBox.IsChecked = setting.UseAdvancedSearch ? true : false;
            FieldFilter.IsChecked = setting.ShowSearchFieldSelector ? true : false;
            ShowLastSearches.IsChecked = setting.ShowLastSearchTermsWindow;
            NumSearchResults.Items.Add("10");
            NumSearchResults.Items.Add("25");
            NumSearchResults.Items.Add("50");
            NumSearchResults.Items.Add("100");
            NumSearchResults.Items.Add("1.000");
            NumSearchResults.Items.Add("10.000");
            NumSearchResults.Items.Add("100.000");
            // A stored count that is not in the list falls back to the 10 entry, which is then
            // what saving writes.
            switch (setting.NumberOfSearchResultsPerPage)
            {
                case 10:
                    NumSearchResults.SelectedValue = "10";
                    break;
                case 25:
                    NumSearchResults.SelectedValue = "25";
                    break;
                case 50:
                    NumSearchResults.SelectedValue = "50";
                    break;
                case 100:
                    NumSearchResults.SelectedValue = "100";
                    break;
                case 1000:
                    NumSearchResults.SelectedValue = "1.000";
                    break;
                case 10000:
                    NumSearchResults.SelectedValue = "10.000";
                    break;
                case 100000:
                    NumSearchResults.SelectedValue = "100.000";
                    break;
                default:
                    NumSearchResults.SelectedValue = "10";
                    break;
            } 
            // Index 0 is the no-example entry, so index n means n examples per result.
            NumExamples.Items.Add(Fenvalio.Properties.Settings.Settings_NoExample);
            NumExamples.Items.Add("1");
            NumExamples.Items.Add("2");
            NumExamples.Items.Add("3");
            NumExamples.Items.Add("4");
            NumExamples.Items.Add("5");
            NumExamples.SelectedIndex = setting.NumberOfExamplesPerResult;
           
        }
        public void SaveSearchSettings()
        {
            Settings settings = IndexCommons.Models.Settings.Load();
            // A null check state counts as false here, while ShowLastSearches below defaults to
            // true.
            settings.UseAdvancedSearch = CheckBox.IsChecked == true ? true : false;
            settings.ShowSearchFieldSelector = FieldFilter.IsChecked == true ? true : false;
            settings.ShowLastSearchTermsWindow = ShowLastSearches.IsChecked ?? true;
            // Removing the dots turns "1.000" into 1000; the list entries are fixed text, so the
            // dot is always present in the three largest values whatever the culture.
            settings.NumberOfSearchResultsPerPage = int.Parse((NumSearchResults.SelectedValue as string)!.Replace(".", ""));
            settings.NumberOfExamplesPerResult = NumExamples.SelectedIndex;
            settings.Save();
        }
    }
}
