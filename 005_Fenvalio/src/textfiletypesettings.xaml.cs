/*
 * Edits the list of extra file extensions that are treated as text files. Every assignment to
 * FileExtensions sorts the list and rebuilds all rows, so both adding and deleting work by
 * assigning a new list. Typed entries are normalised, then checked for length, duplicates and
 * reserved characters. Each is either added or reported through the input layout's error text.
 */
using IndexCommons;
using IndexCommons.Parser;
using Fenvalio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.Windows.Controls;
using Syncfusion.UI.Xaml.TextInputLayout;
using Syncfusion.Windows.Controls.Input;
using System.Security.Principal;

namespace Fenvalio
{
    public partial class TextFileTypeSettings : UserControl
    {
        public List<string> AllCurrentFileExtensions { get; set; }
        private List<string> fileExtensions;
        public List<string> FileExtensions {
            get
            {
                return fileExtensions;
            }
            set
            {
                // Sorts into a new list rather than keeping the caller's; each rebuilt row
                // subscribes Item_DeleteItem and takes the current button size.
                fileExtensions = value.OrderBy(x => x).ToList();
                this.ResultListStackPanel.Items.Clear();
                foreach (var extension in FileExtensions)
                {
                    var textTypeItem = new TextFileTypeItem(extension);
                    textTypeItem.ButtonSize = buttonSize;
                    textTypeItem.DeleteItem += Item_DeleteItem;
                    this.ResultListStackPanel.Items.Add(textTypeItem);
                    
                }
            }
        }

        private double buttonSize = 32;

        public double ButtonSize {
            get
            {
                return buttonSize;
            }
            set
            {
                buttonSize = value;
                // Pushes the new size to the rows that exist now; rows built later get it from the
                // FileExtensions setter.
                foreach (var child in ResultListStackPanel.Items)
                {
                    if(child is TextFileTypeItem exttype)
                    {
                        exttype.ButtonSize = buttonSize;
                    }
                }
            }
        }

        public TextFileTypeSettings()
        {
            InitializeComponent();
            ResultListStackPanel.Width = this.TextFileTypeSettingInformation.FontSize * 20;
            TextFileTypeSettingInformation.Text = Fenvalio.Properties.Settings.Settings_TextFileTypesIntroduction;
        }

        public void FocusTextField()
        {
            AddNewTextFileType.Focus();
        }

        /// <summary>
        /// Case-insensitive lookup of a row by its extension; returns null when no row matches.
        /// </summary>
        private TextFileTypeItem FindItemByText(string text)
        {
            foreach(var child in ResultListStackPanel.Items)
            {
                if(child is TextFileTypeItem childTextType)
                {
                    if(childTextType.Extension.Equals(text, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return childTextType;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The sender is the extension string raised by TextFileTypeItem. Remove changes the stored
        /// list in place, and only the reassignment below rebuilds the rows.
        /// </summary>
        private void Item_DeleteItem(object sender, RoutedEventArgs e)
        {
            var item = FindItemByText(sender as string);
            if(item != null) 
            { 
                FileExtensions.Remove(item.Extension);
                FileExtensions = FileExtensions.ToList();

            }
        }

        /// <summary>
        /// Enter adds the typed text; any other key clears an earlier error while the user edits.
        /// </summary>
        private void TextFileTypeTermChanged(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                AddTextFileType(sender, null);
            }
            else
            {
                ClearError();
            }
        }

        private void SetError(string error)
        {
            AddNewTextFileTypeLayout.ErrorText = error;
            AddNewTextFileTypeLayout.HasError = true;

        }
        private void ClearError()
        {
            AddNewTextFileTypeLayout.ErrorText = "";
            AddNewTextFileTypeLayout.HasError = false;
        }


        private void AddTextFileType(object sender, RoutedEventArgs e)
        {
            // Upper-cases, trims, drops leading dots and trims again, so " .md " becomes "MD",
            // while "." or ".." becomes empty and is ignored without an error.
            string newType = AddNewTextFileType.Text.ToUpper().Trim().TrimStart('.').Trim();
            // Outer whitespace is already trimmed here, so only a space inside the value triggers
            // this.
            if(newType.Contains(' '))
            {
                SetError(Fenvalio.Properties.Settings.Settings_TextExtensionErrorNoWhitespaces);
                return;
            }
            if(newType.Length > 0)
            {
                // Only the first failing check is reported, in this order: more than 12
                // characters, then an existing entry, then reserved characters.
                if(newType.Length > 12)
                {
                    SetError(Fenvalio.Properties.Settings.Settings_TextExtensionErrorMaxLength);
                }
                else if(AllCurrentFileExtensions.Contains(newType, StringComparer.InvariantCultureIgnoreCase) 
                    || FileExtensions.Contains(newType, StringComparer.InvariantCultureIgnoreCase)
                    || newType.Equals("txt", StringComparison.CurrentCultureIgnoreCase) || newType.Equals("readme", StringComparison.InvariantCultureIgnoreCase))
                {
                    // An entry counts as existing if it is in either list, compared
                    // case-insensitively, or if it is TXT or README even when neither list
                    // contains them.
                    SetError(Fenvalio.Properties.Settings.Settings_TextExtensionErrorAlreadyExists);
                }
                else if(newType.Contains('?') || newType.Contains(':') || newType.Contains('\\') || newType.Contains('<') ||
                    newType.Contains('>') || newType.Contains('"') || newType.Contains('/') || newType.Contains('|')
                    || newType.Contains('*'))
                {
                    // These are the characters Windows forbids in file names.
                    SetError(Fenvalio.Properties.Settings.Settings_TextExtensionErrorReservedCharacters);
                }
                else
                {
                    // Concat makes a new list so the setter re-sorts and redraws. The new row is
                    // then looked up to scroll it into view, because sorting can place it
                    // anywhere.
                    FileExtensions = FileExtensions.Concat(new[] { newType }).ToList();
                    var newItem = FindItemByText(newType);
                    if(newItem != null) 
                    { 
                        ResultListStackPanel.ScrollIntoView(newItem);
                    }
                    // Clearing and refocusing the field lets the user type the next extension
                    // straight away.
                    AddNewTextFileType.Text = "";
                    AddNewTextFileType.Focus();
                    ClearError();
                }
            }
        }
    }
}
