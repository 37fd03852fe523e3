/*
 * One row in the list of extra text file extensions. It shows the extension in upper case. When
 * its delete button is clicked, it raises DeleteItem with the extension string as the sender, so
 * the owning list can find and remove the row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Fenvalio
{
    public partial class TextFileTypeItem : UserControl
    {
        public string Extension { get; private set; }
        /// <summary>
        /// Holds the size already divided by 1.2, so the getter returns the shrunk value: setting
        /// 32 stores and returns about 26.67.
        /// </summary>
        private double buttonSize = 32.0 / 1.2;
        public double ButtonSize
        {
            set
            {
                buttonSize = value / 1.2;
                DeleteEntryViewBox.Height = buttonSize;
                DeleteEntryViewBox.Width = buttonSize;
            }

            get
            {
                return buttonSize;
            }
        }

        public event EventHandler<RoutedEventArgs> DeleteItem;

        public TextFileTypeItem(string extension)
        {
            InitializeComponent();
            Extension = extension;
            ExtensionText.Content = extension.ToUpper();
        }

        private void DeleteEntryButton(object sender, RoutedEventArgs e)
        {
            if (DeleteItem != null)
            {
                // The sender is the extension string, not this control, and the event args are
                // null.
                DeleteItem.Invoke(Extension, null);
            }
        }
    }
}
