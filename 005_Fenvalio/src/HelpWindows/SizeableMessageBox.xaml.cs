/*
 * Replaces the standard message box with one whose size follows the saved font size. The
 * constructor scales the icon, margin and width by the ratio of the saved font size to the
 * window's starting one. ConfigureButtons then maps the MessageBoxButton choice onto up to three
 * buttons, storing the MessageBoxResult each one yields and optionally swapping its label from the
 * texts dictionary. ConfigureIcon shows a question or error image. Button_Click copies the clicked
 * button's stored result into Result and closes, and the static Show builds the dialog, runs it
 * modally and returns Result.
 */
using IndexCommons.Models;
using Fenvalio.Properties;
using Settings = IndexCommons.Models.Settings;
using System.Collections.Generic;
using System.Windows;

namespace Fenvalio.HelpWindows
{
    public partial class SizeableMessageBox : Window
    {
        /// <summary>
        /// Keeps its default of MessageBoxResult.None if the window is closed without a button.
        /// </summary>
        public MessageBoxResult Result { get; private set; }
        /// <summary>
        /// The three button results are set by ConfigureButtons and read back by Button_Click.
        /// </summary>
        private MessageBoxResult Button1Result { get; set; }
        private MessageBoxResult Button2Result { get; set; }
        private MessageBoxResult Button3Result { get; set; }

        // texts: Dictionary: pair of button identification and text ID
        // Use the DefaultMessageBoxButton enum to name the used buttons
        public SizeableMessageBox(string title, string caption, MessageBoxButton buttons, DefaultMessageBoxButton defaultButton,
                                  MessageBoxImage icon, Dictionary<DefaultMessageBoxButton, string> texts=null)
        {
            InitializeComponent();

            Settings ASt = Settings.Load();

            Settings st = Settings.Load();
            // The ratio must be taken before FontSize is overwritten on the next line, e.g. saved
            // 18 over a starting 12 gives 1.5, so the icon is 48 and the margin 15.
            double fac = st.FontSize / this.FontSize;
            this.FontSize = st.FontSize;
            IconBox.Width = 32 * fac;
            IconBox.Height = 32 * fac;
            MainGrid.Margin = new Thickness(10 * fac);
            this.Width = 600 * fac;
            // Width is clamped to 320 through 900, e.g. a factor of 2 gives 1200, which becomes
            // 900.
            if (this.Width < 320) this.Width = 320;
            if (this.Width > 900) this.Width = 900;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Title = title;
            this.CaptionText.Text = caption;

            // An empty dictionary makes every button fall back to its standard label.
            if (texts == null) {
                texts = new Dictionary<DefaultMessageBoxButton, string>();
            }

            // configure buttons and icon
            ConfigureButtons(buttons, defaultButton, texts);
            ConfigureIcon(icon);
        }

        /// <summary>
        /// The custom label is used only when the key exists with a non-null value; otherwise the
        /// standard resource text is used.
        /// </summary>
        private void SetButtonContent(System.Windows.Controls.ContentControl item, string text,
                                      DefaultMessageBoxButton currentButton,
                                      Dictionary<DefaultMessageBoxButton, string> texts)
        {
            if (texts?.ContainsKey(currentButton) == true && texts[currentButton] != null) {
                item.Content = texts[currentButton];
            } else  {
                item.Content = text;
            }
        }

        private void ConfigureButtons(MessageBoxButton buttons, DefaultMessageBoxButton defaultButton, Dictionary<DefaultMessageBoxButton, string> tx)
        {
            switch (buttons)
            {
                // With a single OK button, Button1 is the default whatever defaultButton says.
                case MessageBoxButton.OK:
                    SetButtonContent(Button1, Fenvalio.Properties.Resources.Resources_Ok, DefaultMessageBoxButton.OK, tx);
                    Button1Result = MessageBoxResult.OK;
                    Button1.IsDefault = true;
                    break;
                case MessageBoxButton.OKCancel:
                    SetButtonContent(Button1, Fenvalio.Properties.Resources.Resources_Ok, DefaultMessageBoxButton.OK, tx);
                    Button1Result = MessageBoxResult.OK;
                    // With defaultButton None, neither button matches here, and the fallback after
                    // the switch makes Button1 the default.
                    Button1.IsDefault = defaultButton == DefaultMessageBoxButton.OK;
                    SetButtonContent(Button2, Fenvalio.Properties.Resources.Resources_Cancel, DefaultMessageBoxButton.Cancel, tx);
                    Button2Result = MessageBoxResult.Cancel;
                    Button2.IsDefault = defaultButton ==  DefaultMessageBoxButton.Cancel;
                    Button2.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    SetButtonContent(Button1, Fenvalio.Properties.Resources.Resources_Yes, DefaultMessageBoxButton.Yes, tx);
                    Button1Result = MessageBoxResult.Yes;
                    Button1.IsDefault = defaultButton == DefaultMessageBoxButton.Yes;
                    SetButtonContent(Button2, Fenvalio.Properties.Resources.Resources_No, DefaultMessageBoxButton.No, tx);
                    Button2Result = MessageBoxResult.No;
                    Button2.Visibility = Visibility.Visible;
                    Button2.IsDefault = defaultButton == DefaultMessageBoxButton.No;
                    break;
                case MessageBoxButton.YesNoCancel:
                    SetButtonContent(Button1, Fenvalio.Properties.Resources.Resources_Yes, DefaultMessageBoxButton.Yes, tx);
                    Button1Result = MessageBoxResult.Yes;
                    Button1.IsDefault = defaultButton == DefaultMessageBoxButton.Yes;
                    SetButtonContent(Button2, Fenvalio.Properties.Resources.Resources_No, DefaultMessageBoxButton.No, tx);
                    Button2Result = MessageBoxResult.No;
                    Button2.IsDefault = defaultButton == DefaultMessageBoxButton.No;
                    SetButtonContent(Button3, Fenvalio.Properties.Resources.Resources_Cancel, DefaultMessageBoxButton.Cancel, tx);
                    Button3Result = MessageBoxResult.Cancel;
                    Button3.IsDefault = defaultButton == DefaultMessageBoxButton.Cancel;
                    Button2.Visibility = Visibility.Visible;
                    Button3.Visibility = Visibility.Visible;
                    break;
            }
            // Button1 is shown for every choice; Button2 and Button3 only become visible in the
            // cases above that use them.
            Button1.Visibility = Visibility.Visible;
            // Fallback for a defaultButton that matches none of the shown buttons, e.g. YesNo with
            // Cancel leaves both false, so Button1 is made the default.
            if (!Button2.IsDefault && !Button3.IsDefault) Button1.IsDefault = true;
            // Focus goes to Button1 even when another button is the default.
            Button1.Focus();
        }
        /// <summary>
        /// Only Question and Error have images; Information, Warning and any other value leave the
        /// icon area empty.
        /// </summary>
        private void ConfigureIcon(MessageBoxImage icon)
        {
            switch (icon)
            {
                case MessageBoxImage.Question:
                    QuestionImage.Visibility = Visibility.Visible;
                    break;
                case MessageBoxImage.Information:
                    break;
                case MessageBoxImage.Warning:
                    break;
                case MessageBoxImage.Error:
                    ErrorImage.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// One handler serves all three buttons and tells them apart by reference. DialogResult is
        /// true for every button, so callers must read Result to know which one was clicked.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == this.Button1) Result = Button1Result;
            else if (sender == this.Button2) Result = Button2Result;
            else if (sender == this.Button3) Result = Button3Result;
            this.DialogResult = true;
            this.Close();
        }

        // custom Show-Methode
        public static MessageBoxResult Show(string title, string caption, MessageBoxButton buttons,
                                            DefaultMessageBoxButton defaultButton, MessageBoxImage icon, 
                                            Dictionary<DefaultMessageBoxButton, string> texts = null)
        {
            // ShowDialog blocks until the window closes, so Result is final when it is returned.
            SizeableMessageBox dlg = new SizeableMessageBox(title, caption, buttons, defaultButton, icon, texts);
            dlg.ShowDialog();
            return dlg.Result;
        }

    }
    /// <summary>
    /// Names the button that should be the default and serves as the key for custom button labels;
    /// None selects none, which leads to the Button1 fallback.
    /// </summary>
    public enum DefaultMessageBoxButton
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 3,
        No= 4
    }
}
