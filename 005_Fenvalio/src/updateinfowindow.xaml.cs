/*
 * Asks the user what to do about an available update and keeps the answer in Behaviour, to be read
 * after the window closes. Its sizes, margins and paddings are derived from the stored font size.
 * The release notes stay hidden until the What's new button reveals them and makes the window
 * taller.
 */
using IndexCommons.Models;
using System.Windows;

namespace Fenvalio
{
    public partial class UpdateInfoWindow : Window
    {
        /// <summary>
        /// Starts as UpdateLater, so closing through the title bar reports the same choice as the
        /// Update later button.
        /// </summary>
        UpdateBehaviour m_behaviour = UpdateBehaviour.UpdateLater;

        public UpdateInfoWindow(string version, string whatsnew)
        {
            InitializeComponent();

            var settings = IndexCommons.Models.Settings.Load();
            this.FontSize = settings.FontSize;

            WhatsNew.Visibility = Visibility.Collapsed;
            WhatsNewBorder.Visibility = Visibility.Collapsed;

            // At font size 16 the window is 320 high and 640 wide, and it grows to 480 high when
            // the notes are shown.
            this.Height = FontSize * 20;
            this.Width = FontSize * 40;
            
            this.SpacingBelowTopRow.Height = new GridLength(this.FontSize * 1.5);

            
            // The version string fills the format placeholder in the localised text.
            TrialInfoText.Text = string.Format(Fenvalio.Properties.UpdateInfoWindow.UpdateInfoWindow_FreeUpdateAvailable, version);
            WhatsNewContent.Text = whatsnew;

            LayoutGrid.Margin = new Thickness(FontSize);
            WhatsNewBorder.Margin = new Thickness(0, FontSize,0, FontSize);

            ButtonSpacer1.Width = FontSize / 2;
            ButtonSpacer2.Width = FontSize / 2;
            UpdateNow.Padding = new Thickness(FontSize * 0.8, FontSize * 0.4, FontSize * 0.8, FontSize * 0.4);
            UpdateLater.Padding = new Thickness(FontSize * 0.8, FontSize * 0.4, FontSize * 0.8, FontSize * 0.4);
            AskNeverAgain.Padding = new Thickness(FontSize * 0.8, FontSize * 0.4, FontSize * 0.8, FontSize * 0.4);
            WhatsNewButton.Padding = new Thickness(FontSize * 0.8, FontSize * 0.4, FontSize * 0.8, FontSize * 0.4);

        }


        public UpdateBehaviour Behaviour
        {
            get
            {
                return m_behaviour;
            }
        }

        private void AskNeverAgain_Click(object sender, RoutedEventArgs e)
        {
            m_behaviour = UpdateBehaviour.NotThisVersion;
            this.Close();
        }

        private void UpdateLater_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UpdateNow_Click(object sender, RoutedEventArgs e)
        {
            m_behaviour = UpdateBehaviour.UpdateNow;
            this.Close();
        }

        private void WhatsNewButton_Click(object sender, RoutedEventArgs e)
        {
            WhatsNewBorder.Visibility = Visibility.Visible;
            WhatsNew.Visibility = Visibility.Visible;
            // The button hides itself because the notes cannot be collapsed again.
            WhatsNewButton.Visibility = Visibility.Collapsed;
            this.Height = FontSize * 30;
        }
    }
}
