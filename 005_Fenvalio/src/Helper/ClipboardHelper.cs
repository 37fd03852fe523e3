/*
 * Writes to the system clipboard with up to five attempts 100 ms apart, since the clipboard calls
 * can throw while another program holds it. If every attempt fails, nothing is copied and no error
 * reaches the caller. CopyRangeToClipboard serialises a TextRange as RTF, hands both RTF and plain
 * text to the two-argument overload, then invokes the callback.
 */
using Fenvalio.Helper;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;

namespace Fenvalio.Helper;

public class ClipboardHelper
{
    /// <summary>
    /// For standard text
    /// </summary>
    /// <param name="text"></param>
    public static void CopyToClipboard(string text)
    {
        for (int tries = 0 ; tries < 5; tries++)
        {
            try
            {
                System.Windows.Clipboard.Clear();
                System.Windows.Clipboard.SetText(text);
                return;
            }
            catch
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// For documents
    /// </summary>
    /// <param name="text"></param>
    /// <param name="rtfText"></param>
    public static void CopyToClipboard(string text, string rtfText)
    {
        for (int tries = 0; tries < 5; tries++)
        {
            try
            {
                System.Windows.Clipboard.Clear();
                var dataObject = new System.Windows.DataObject();
                // One data object carries both formats so a paste target can choose RTF or plain
                // text; passing true keeps the data on the clipboard after the program exits.
                dataObject.SetText(rtfText, System.Windows.TextDataFormat.Rtf);
                dataObject.SetText(text);
                System.Windows.Clipboard.SetDataObject(dataObject, true);
                return;
            }
            catch
            {
                Thread.Sleep(100);
            }
        }
    }


    public delegate void CopyToClipboardCompleteEventHandler(object sender, EventArgs e);

    public static void CopyRangeToClipboard(TextRange textRange, CopyToClipboardCompleteEventHandler CopyToClipboardComplete)
    {
        try
        {
            string text;
            using (var streamMain = new MemoryStream())
            {
                textRange.Save(streamMain, DataFormats.Rtf);
                text = Encoding.UTF8.GetString(streamMain.ToArray());
            }
            string plainText = textRange.Text;

            CopyToClipboard(plainText, text);

            // Runs even when all copy attempts failed, because that overload never throws; sender
            // and args are both null.
            if (CopyToClipboardComplete != null)
            {
                CopyToClipboardComplete(null, null!);
            }
        }
        catch (Exception ex)
        {
            // A failed RTF save ends here without copying or calling back.
            Logger.Debug($"Copy to clipboard: {ex.Message}");
        }
    }
}
