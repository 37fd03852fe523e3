/*
 * Wraps a radio button and a separate label in one user control, forwarding events and properties
 * to the inner RButton and ButtonLabel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio.BasicControls
{
    public partial class RadioButtonExt : UserControl
    {

        public event RoutedEventHandler Checked
        {
            // Handlers are attached directly to RButton, so they receive RButton as sender rather
            // than this control.
            add { RButton.Checked += value; }
            remove { RButton.Checked -= value; }
        }

        public event RoutedEventHandler Unchecked
        {
            add { RButton.Unchecked += value; }
            remove { RButton.Unchecked -= value; }
        }

        public string GroupName
        {
            get { return RButton.GroupName; }
            set { RButton.GroupName = value; }
        }

        /// <summary>
        /// Only stored here; nothing in this control reads it.
        /// </summary>
        public string? Identifier { get; set; }

        public bool? IsChecked
        {
            get { return RButton.IsChecked; }
            set { RButton.IsChecked = value; }
        }

        public object LabelContent
        {
            get { return ButtonLabel.Content; }
            set { ButtonLabel.Content = value; }
        }

        public RadioButtonExt()
        {
            InitializeComponent();
        }


    }
}
