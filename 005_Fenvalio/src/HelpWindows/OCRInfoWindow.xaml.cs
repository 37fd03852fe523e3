/*
 * Shows a dialog reporting how many PDFs are waiting for text recognition and records which of
 * three buttons the user picked. The constructor applies the saved UI language, font size and
 * reading direction, then sizes the window from the font size. It fills the info text by splitting
 * a localized template at a placeholder and putting the count in bold between the parts. Each
 * button handler stores its choice in Decision and closes the window.
 */
using IndexCommons.Models;
using Fenvalio.Properties;
using Settings = IndexCommons.Models.Settings;
using System;
using System.Windows;
using System.Windows.Documents;

namespace Fenvalio.HelpWindows
{
    public partial class OCRInfoWindow : Window
    {

        /// <summary>
        /// Starts as NotNow, so closing the window without a button reads as "not now".
        /// </summary>
        public OCRUserDecision Decision { get; private set; } = OCRUserDecision.NotNow;

        public OCRInfoWindow(int num)
        {
            InitializeComponent();

            Settings st = Settings.Load();
            // The culture is set before the OCR texts are read below.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(st.UILanguage);
            this.FontSize = st.FontSize;
            MainGrid.FlowDirection = (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight);

            // Size grows with the font and is capped, e.g. font size 12 gives 360 by 720, while 30
            // or more hits the 900 height cap.
            this.Height = Math.Min(this.FontSize * 30, 900);
            this.Width = Math.Min(this.FontSize * 60, 1200);

            this.Title = OCR.InfoWindowTitle;
            WindowTitle.Content = OCR.InfoWindowSubTitle;
            string txt = OCR.InfoWindowInfoText;
            // Without the placeholder there is one part, and the bold count then follows the whole
            // text.
            string[] txta = txt.Split("{{NumberOfPDFs}}");

            Run r = new Run(num.ToString()) { FontWeight = FontWeights.Bold };

            InfoText.Inlines.Add(new Run(txta[0]));
            InfoText.Inlines.Add(r);
            if (txta.Length > 1) InfoText.Inlines.Add(new Run(txta[1]));

            NotNowButton.Content = OCR.InfoWindowAskLater;
            AcceptButton.Content = OCR.InfoWindowRecognizeNow;
            CancelButton.Content = OCR.InfoWindowCancel;
        }
        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            Decision = OCRUserDecision.Accept;
            this.Close();
        }

        private void NotNowButton_Click(object sender, RoutedEventArgs e)
        {
            Decision = OCRUserDecision.NotNow;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Decision = OCRUserDecision.Cancel;
            this.Close();
        }
    }
}
