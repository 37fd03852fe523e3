/*
 * Shows the last recorded error from saved settings and, if the user agrees, mails it over SMTP
 * with an optional sender address and extra text, then reports the outcome in a ReportResult
 * dialog. The constructor reads the settings once for the font size and the error. If there is no
 * exception text, the window closes as soon as it loads. A successful send clears LastError and
 * saves the settings, so the next run has nothing to report; a failed send leaves the error in
 * place.
 */
using IndexCommons.Models;
using ReportProblem.Resources;
using System;
using System.Net.Mail;
using System.Windows;

namespace ReportProblem;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    private string ErrorTitle = "";
    private string ExceptionInfo = "";

    private double DialogFontSize = 0;

    public MainWindow()
    {
        var settings = Settings.Load();
        this.FontSize = settings.FontSize;
        DialogFontSize = settings.FontSize;
        this.InitializeComponent();

        // LastError may be null, leaving both fields null; the check below then closes the window
        // as soon as it has loaded.
        ErrorTitle = settings.LastError?.ErrorCategory;
        ExceptionInfo = settings.LastError?.ExceptionMessage;
        if (string.IsNullOrEmpty(ExceptionInfo))
            this.Loaded += (s, e) => this.Close();
    }

    private void No_Button_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void Yes_Button_Click(object sender, RoutedEventArgs e)
    {
        // This default sender is used when the box is blank; only a non-blank entry is checked,
        // and an invalid one stops the send so the user can correct it.
        string userEmailAddress = "user@reports.example";
        if (!string.IsNullOrWhiteSpace(this.EmailAddress.Text))
        {
            if (IsValidEmail(this.EmailAddress.Text))
            {
                userEmailAddress = this.EmailAddress.Text.Trim();
            }
            else
            {
                MessageBox.Show(this, Report.Report_BadEmailFormat, Report.Report_ErrorTitle, MessageBoxButton.OK);
                return;
            }
        }

        bool sendOk = SendLogs(ExceptionInfo, ErrorTitle, userEmailAddress, this.AdditionalInformation.Text);
        if (sendOk)
        {
            var result = new ReportResult(Report.Report_CrashSendOK, this.DialogFontSize);
            result.Owner = this;
            result.ShowDialog();
        }
        else
        {
            var result = new ReportResult(Report.Report_CrashSendFailed, this.DialogFontSize);
            result.Owner = this;
            result.ShowDialog();
        }

        this.Close();
    }

    private bool IsValidEmail(string email)
    {
        var trimmedEmail = email.Trim();

        // A trailing dot is rejected before parsing.
        if (trimmedEmail.EndsWith("."))
        {
            return false;
        }
        try
        {
            var addr = new System.Net.Mail.MailAddress(email);
            // The untrimmed input is parsed and then compared with the trimmed text, so input
            // whose extracted address differs, such as a display-name form, is rejected.
            return addr.Address == trimmedEmail;
        }
        catch
        {
            return false;
        }
    }

    public static bool SendLogs(string text, string type, string from, string additionalInfo)
    {
        bool ok = false;

        try
        {
            MailMessage mail = new MailMessage(from, "crashreport@reports.example");
            mail.Subject = "Automatic Error Report (" + type + ")";
            mail.Body = "Additional Info: " + additionalInfo + Environment.NewLine + Environment.NewLine + text;
            SmtpClient client = new SmtpClient("reports.example");
            client.Send(mail);
            // ok is set before the settings are reset, so an exception while saving still returns
            // true.
            ok = true;

            // The settings are cleared only after Send returns without throwing.
            var settings = Settings.Load();
            settings.LastError = null;  // reset
            settings.Save();
        }
        catch (Exception)
        {
        }

        return ok;
    }
}
