/*
 * Shows a notice window in the stored font size, which is applied before InitializeComponent
 * builds the content, and closes it when CloseInfo runs.
 */
using System.Windows;

using IndexCommons.Models;

namespace Fenvalio.SettingWindows;

/// <summary>
/// Interaktionslogik für WarningLanguageRestart.xaml
/// </summary>
public partial class WarningLanguageRestart : Window
{
    public WarningLanguageRestart()
    {
        Settings set = Settings.Load();
        FontSize = set.FontSize;
        InitializeComponent();
    }
    private void CloseInfo(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
