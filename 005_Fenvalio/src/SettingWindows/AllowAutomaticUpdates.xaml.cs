/*
 * Asks whether automatic updates are allowed and saves the checkbox state when CloseSetting runs.
 * The window height scales with the stored font size; for example, 14 gives 168.
 */
using System.Windows;

using IndexCommons.Models;

namespace Fenvalio.SettingWindows;

/// <summary>
/// Interaktionslogik für AllowAutomaticUpdates.xaml
/// </summary>
public partial class AllowAutomaticUpdates : Window
{
    public AllowAutomaticUpdates()
    {
        Settings set = Settings.Load();
        FontSize = set.FontSize;

        InitializeComponent();
        Height = 1.2 * 10 * set.FontSize;
    }

    private void CloseSetting(object sender, RoutedEventArgs e)
    {
        var set = Settings.Load();

        set.UseAutomaticUpdate = CheckBox.IsChecked;
        set.Save();

        Close();
    }
}
