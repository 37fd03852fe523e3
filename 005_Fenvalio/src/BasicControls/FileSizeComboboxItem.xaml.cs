/*
 * A combo box entry that shows a label and a size marker in a grid of fixed width and carries a
 * FileSize. Through IAdditionalInfo it exposes the label (not the marker text) as DisplayText and
 * the FileSize as UserData. Both are read-only, and their setters throw NotSupportedException.
 */
using Fenvalio.Helper;
using System;
using System.Windows;
using Fenvalio.Interfaces;
using IndexCommons.Models;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// Interaktionslogik für FileSizeComboboxItem.xaml
    /// </summary>
    public partial class FileSizeComboBoxItem : IAdditionalInfo
    {
        public FileSizeComboBoxItem(string text, string sizetext, double maxwidth, FileSize fileSize) {
            InitializeComponent();
            TextContent.Text = text;
            SizeMarker.Text = sizetext;
            LayoutGrid.Width = maxwidth;
            SizeText = text;
            Size = fileSize;
        }

        private string SizeText { get; }

        public FileSize Size { get; }


        public object UserData { get => Size; set => throw new NotSupportedException(); }

        public string DisplayText { get => SizeText; set => throw new NotSupportedException(); }
    }
}
