/*
 * Dialog that hosts the TextFileTypeSettings control and passes its extension lists and button
 * size straight through to it. The window is sized from the font size in the stored settings. Its
 * layout follows the reading direction of the UI culture, and OK or Cancel sets DialogResult
 * before closing.
 */
using IndexCommons.Models;
using Syncfusion.Windows.Shared;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Fenvalio
{
    public partial class TextFileTypesWindow : Window
    {
        private double buttonSize { get; set; } = 32.0;

        public double ButtonSize { 
            get
            {
                return buttonSize;
            }
            set
            {
                buttonSize = value;
                TextFileTypes.ButtonSize = buttonSize;
            } 
        }


        public TextFileTypesWindow()
        {
            InitializeComponent();

            var settings = IndexCommons.Models.Settings.Load();
            // Scales the 800 by 600 size by the stored font relative to the window's own, never
            // below it. With 18 stored and 12 current, the ratio of 1.5 gives 900 high and 1200
            // wide; a smaller stored font is raised back to 600 by 800.
            var ratio = settings.FontSize / this.FontSize;
            this.FontSize = settings.FontSize;
            this.Height = 600 * ratio;
            this.Width = 800 * ratio;

            if (this.Height < 600)
                this.Height = 600;

            if (this.Width < 800)
                this.Width = 800;

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner; // Place window over main window
            this.TextTypeWindow.FlowDirection = Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // Runs on Loaded despite the handler's name, so the input field has focus once the
            // window is shown.
            this.Loaded += TextFileTypesWindow_GotFocus;
        }

        public List<string> FileExtensions
        {
            get
            {
                return TextFileTypes.FileExtensions;
            }
            set
            {
                // Assigning here makes the inner control sort the list and rebuild its rows.
                TextFileTypes.FileExtensions = value;
            }
        }

        public List<string> AllCurrentFileExtensions
        {
            get
            {
                return TextFileTypes.AllCurrentFileExtensions;
            }
            set
            {
                TextFileTypes.AllCurrentFileExtensions = value;
            }
        }

        private void TextFileTypesWindow_GotFocus(object sender, RoutedEventArgs e)
        {
            TextFileTypes.FocusTextField();
        }


        private void OK(object sender, RoutedEventArgs e)
        {
            // The value set here is what ShowDialog returns to the caller.
            this.DialogResult = true;
            this.Close();
        }


        // Cancel button event handler
        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

    }
}
