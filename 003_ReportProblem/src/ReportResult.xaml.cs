/*
 * Modal dialog that shows one result message at a font size the caller supplies; OK just closes
 * it.
 */
using System.Windows;

namespace ReportProblem;

public partial class ReportResult : Window
{
    public ReportResult(string result, double size)
    {
        this.FontSize = size;

        this.InitializeComponent();
        this.ResultText.Text = result;
    }

    private void Ok_Button_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
