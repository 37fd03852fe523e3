/*
 * A user control for one PDF waiting for OCR: it shows the file name and a folder path fitted to
 * the available width, runs the external AddOCRToPDF.exe on the file, and reports progress and the
 * final outcome. The output goes next to the input as name-ocr.pdf, and if that file already
 * exists the item starts in Waiting until the overwrite button clears it. RunOCRProcess starts the
 * process. Output lines containing "%" drive the progress bar on the UI thread, and all other
 * lines collect in ErrorStatus. The Exited handler turns that text into a colour, a tooltip and
 * the Done state, and marks the file done in the saved image-PDF list. State shared with the
 * reader and exit threads is guarded by locking the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IndexCommons.Models;
using Fenvalio;
using Fenvalio.Helper;
using TextBlock = System.Windows.Controls.TextBlock;

namespace EvnoDex
{
    /// <summary>
    /// Interaktionslogik für WorkItem.xaml
    /// </summary>
    public partial class WorkItem : UserControl
    {
        /// <summary>
        /// Full input path, and also the key used, ignoring case, to find this file's entry in
        /// ImagePDFList when the run finishes.
        /// </summary>
        public string FullFilename { get; private set; }
        /// <summary>
        /// Starts at -1, which no real width equals, so the first LayoutUpdated always recomputes
        /// the shortened path.
        /// </summary>
        private double LastPathWidth { get; set; }
        public event RoutedEventHandler? RemoveItemClicked;
        /// <summary>
        /// Set in this file to Queued at construction, InProgress in RunOCRProcess, and Done in the
        /// exit handler.
        /// </summary>
        public WorkItemState State { get; set; }
        public bool Done { get; private set; }
        /// <summary>
        /// True while an existing output file waits for the user to confirm overwriting it.
        /// </summary>
        public bool Waiting { get; private set; }
        /// <summary>
        /// Holds the running process, and is null otherwise; it is assigned in RunOCRProcess and
        /// cleared on exit, both under the instance lock.
        /// </summary>
        private Process? OCRProcess { get; set; } = null;

        public WorkItem(string fullfilename)
        {
            this.FullFilename = fullfilename;
            this.LastPathWidth = -1;
            State = WorkItemState.Queued;
            Done = false;
            Waiting = false;
            InitializeComponent();
            OpenFileButton.ExternalLinkButtonClick += OpenFile;
            OpenFolderButton.ExternalLinkButtonClick += OpenFolder;

            var inlinefilename = new TextBlock();
            inlinefilename.Inlines.Add(System.IO.Path.GetFileName(FullFilename));
            Filename.Inlines.Add(inlinefilename);
            Filename.FontWeight = FontWeights.Bold;
            // Before the first layout pass ActualWidth is 0, so this first value is replaced once
            // Path_LayoutUpdated sees the real panel width.
            Path.Content = PathShortener.ShortenPathString(Path, System.IO.Path.GetDirectoryName(FullFilename), PathNameStackpanel.ActualWidth);
            Path.LayoutUpdated += Path_LayoutUpdated;

            this.ProgressBar.ProgressColor = Brushes.DodgerBlue;
            this.ProgressBar.TrackColor = Brushes.Gray;

            // For C:\docs\scan.pdf this gives "scan-ocr", so the output below becomes
            // C:\docs\scan-ocr.pdf.
            string shortnameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(FullFilename) + "-ocr";

            Filename.SizeChanged += Filename_SizeChanged;

            // File already exists, check if we can overwrite it
            OutputFilenameFinal = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FullFilename)!, shortnameWithoutExt + ".pdf");
            if (File.Exists(OutputFilenameFinal))
            {
                // Wait for user interaction
                OverwritePanel.Visibility = Visibility.Visible;
                Waiting = true;
            }
        }

        /// <summary>
        /// The lock keeps this from racing with RunOCRProcess assigning the process or the exit
        /// handler clearing it. When no process is running it does nothing, and a killed process
        /// still goes through OCRProcess_Exited.
        /// </summary>
        public void StopOCRProcess()
        {
            lock (this)
            {
                OCRProcess?.Kill();
            }
        }

        string OutputFilenameFinal { get; set; }
        private string ErrorStatus { get; set; }

        /// <summary>
        /// True from the start of RunOCRProcess until the process exits.
        /// </summary>
        public bool Active { get; internal set; }
        /// <summary>
        /// Set on exit when the collected output contains "ERROR:".
        /// </summary>
        public bool Error { get; internal set; }

        private void Filename_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the cancel button sized to the file name's font size.
            CancelButton.WidthHeight = Filename.FontSize;
        }

        private void Path_LayoutUpdated(object? sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass, so the path is only re-measured and
            // shortened when the panel width has actually changed.
            if (PathNameStackpanel.ActualWidth == LastPathWidth)
                return;
            LastPathWidth = PathNameStackpanel.ActualWidth;
            Path.Content = PathShortener.ShortenPathString(Path, System.IO.Path.GetDirectoryName(FullFilename), PathNameStackpanel.ActualWidth);
        }

        private void OpenFile(object sender, RoutedEventArgs e)
        {
            FileHelper.OpenFile(FullFilename);
        }

        private void OpenFolder(object sender, RoutedEventArgs e)
        {
            FileHelper.OpenFileFolder(FullFilename);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only raises RemoveItemClicked; removing the item or stopping its process is left to
            // the subscriber.
            if (RemoveItemClicked != null)
            {
                RemoveItemClicked(this, e);
            }
        }

        /// <summary>
        /// This touches WPF elements directly, so it must run on the UI thread.
        /// </summary>
        public void RunOCRProcess()
        {
            lock (this)
            {
                Active = true;
                this.Error = false;
                // Clears output from any earlier run, because the exit handler decides the outcome
                // from everything accumulated here.
                this.ErrorStatus = "";
                State = WorkItemState.InProgress;
                ProgressBarConversion.Visibility = Visibility.Visible;
                ProgressGrid.Visibility = Visibility.Visible;
                ProgressBarConversionGrid.Visibility = Visibility.Visible;

                OCRProcess = new Process();
                OCRProcess.StartInfo.UseShellExecute = false;
                OCRProcess.StartInfo.FileName = "AddOCRToPDF.exe";
                OCRProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(OCRProcess.StartInfo.FileName);
                
                // ArgumentList quotes each entry on its own, so paths containing spaces reach the
                // process as single arguments.
                OCRProcess.StartInfo.ArgumentList.Add(FullFilename);
                OCRProcess.StartInfo.ArgumentList.Add(OutputFilenameFinal);
                OCRProcess.StartInfo.CreateNoWindow = true;
                OCRProcess.StartInfo.RedirectStandardError = true;
                OCRProcess.StartInfo.RedirectStandardOutput = true;
                // Both streams go to the same handler, so progress lines and messages are handled
                // the same whichever stream they arrive on.
                OCRProcess.ErrorDataReceived += this.OCRProcess_OutputDataReceived;
                OCRProcess.OutputDataReceived += this.OCRProcess_OutputDataReceived;
                // Without this, Exited is never raised and the item would never reach Done.
                OCRProcess.EnableRaisingEvents = true;
                OCRProcess.Exited += OCRProcess_Exited;

                OCRProcess.Start();
                // Asynchronous reading can only begin after Start; the handlers then run on
                // background threads.
                OCRProcess.BeginErrorReadLine();
                OCRProcess.BeginOutputReadLine();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. UI changes are queued with Dispatcher.BeginInvoke, so
        /// this lock is never held while waiting on the UI thread.
        /// </summary>
        void OCRProcess_Exited(object? sender, EventArgs e)
        {
            (sender as Process)?.WaitForExit();
            lock (this)
            {

                // Collapses runs of blank lines. The loop is needed because one Replace pass turns
                // three line breaks into two, for example "a\r\n\r\n\r\nb" only becomes "a\r\nb"
                // after the second pass.
                while (ErrorStatus.Contains(Environment.NewLine + Environment.NewLine))
                {
                    ErrorStatus = ErrorStatus.Replace(Environment.NewLine + Environment.NewLine, Environment.NewLine);
                }
                State = WorkItemState.Done;
                OCRProcess = null;
                // A local copy, so the queued UI callback sees the text as it was at exit.
                string status = ErrorStatus;
                Error = status.Contains("ERROR:");

                // BeginInvoke only queues the work, so Active and Done below are set before the UI
                // shows the result.
                Dispatcher.BeginInvoke(() =>
                {
                    var tooltip = new TTooltip();
                    tooltip.HideShortcut = true;
                    ProgressBarConversion.Visibility = Visibility.Hidden;
                    ProgressGrid.Visibility = Visibility.Hidden;
                    // Priority order: any "ERROR:" gives red with the warning icon, otherwise
                    // "WARNING:" gives gold with both icons, otherwise green with the checkmark.
                    if (status.Contains("ERROR:"))
                    {
                        this.ProgressBar.ProgressColor = Brushes.Red;
                        tooltip.TooltipTitle = Properties.OCR.OCRWorkItemError;
                        this.WarningMessagePlaceholder.Visibility = Visibility.Visible;
                    }
                    else if (status.Contains("WARNING:"))
                    {
                        this.ProgressBar.ProgressColor = Brushes.Gold;
                        this.WarningInfo.WarningColor = Brushes.Gold;
                        tooltip.TooltipTitle = Properties.OCR.OCRWorkItemWarning;
                        this.WarningMessagePlaceholder.Visibility = Visibility.Visible;
                        this.CheckmarkPlaceholder.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.ProgressBar.ProgressColor = Brushes.LimeGreen;
                        this.CheckmarkPlaceholder.Visibility = Visibility.Visible;
                    }

                    tooltip.Description = TranslateStatus(status);
                    WarningMessagePlaceholder.ToolTip = tooltip;

                    ProgressBarConversionGrid.Visibility = Visibility.Collapsed;

                    // Reloads the list from storage, marks the entry for this path, and saves it
                    // again. SingleOrDefault expects at most one matching entry; when none
                    // matches, nothing is saved.
                    var imagePDFs = ImagePDFList.Load();
                    var item = imagePDFs.ImagePDFFiles.SingleOrDefault(x => x.FullFilename.Equals(this.FullFilename, StringComparison.InvariantCultureIgnoreCase));
                    if (item != null)
                    {
                        item.Done = true;
                        imagePDFs.Save();
                    }
                });
                Active = false;
                Done = true;
            }
        }

        /// <summary>
        /// Removes carriage returns, splits on line feeds, and maps each known ERROR or WARNING
        /// message to its localized text. Unknown ERROR and WARNING lines are kept verbatim, DONE
        /// lines become the done text, and all other lines are dropped. The results are joined with
        /// new lines.
        /// </summary>
        private string TranslateStatus(string errorStatus)
        {
            var strings = new List<string>();
            string[]? lines = errorStatus
                .Replace("\r", "")
                .Split('\n', StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in lines)
            {
                if (line.Contains("ERROR"))
                {
                    if (line.Contains("PDF file can not be opened"))
                    {
                        strings.Add(Properties.OCR.OCRWorkItemCanNotOpen);
                    }
                    else if (line.Contains("contain any graphics with text"))
                    {
                        strings.Add(Properties.OCR.OCRWorkItemNoImagesFound);
                    }
                    else if (line.Contains("Directory can not be created"))
                    {
                        // Takes the text after the first colon that follows the phrase. For
                        // example, "ERROR: Directory can not be created: C:\out" yields "C:\out".
                        // With no colon only the localized text is shown.
                        string directory = "";
                        int indexDirectory = line.IndexOf("Directory can not be created");
                        if (indexDirectory >= 0)
                        {
                            int indexColon = line.IndexOf(":", indexDirectory);
                            if (indexColon >= indexDirectory)
                            {
                                directory = line.Substring(indexColon + 1).Trim();
                            }
                        }
                        strings.Add(Properties.OCR.OCRWorkItemDirectoryCanNotBeCreated + " " + directory);
                    }
                    else if (line.Contains("Target file can not be written"))
                        strings.Add(Properties.OCR.OCRWorkItemCanNotWriteFile);
                    else if (line.Contains("Tesseract OCR engine"))
                        strings.Add(Properties.OCR.OCRWorkItemTesseractProblem);
                    else if (line.Contains("unexpected error occured"))
                        strings.Add(Properties.OCR.OCRWorkItemUnexpectedProblem);
                    else
                        strings.Add(line);
                }
                else if (line.Contains("WARNING"))
                {
                    if (line.Contains("already contains text"))
                        strings.Add(Properties.OCR.OCRWorkItemAlreadyContainsText);
                    else
                        strings.Add(line);
                }
                else if (line.Contains("DONE"))
                {
                    strings.Add(Properties.OCR.OCRWorkItemDone);
                }
            }
            return string.Join(Environment.NewLine, strings);
        }

        /// <summary>
        /// Runs on the output-reader threads. "42% Performing character recognition" splits at '%'
        /// into percent 42 and that state text. If the part before '%' is not an integer, the line
        /// is ignored.
        /// </summary>
        private void OCRProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Data is null when a stream reaches its end.
            if (e != null && e.Data != null)
            {
                if (e.Data.Contains("%"))
                {
                    int percent;
                    var ss = e.Data.Split('%');
                    string pstr = ss[0].Trim();
                    string stateString = ss[1].Trim(); // Status is fixed in the api and can not be localized.
                    if (int.TryParse(pstr, out percent))
                    {
                        // Invoke blocks this reader thread until the UI thread has applied the
                        // progress; the lock is not held here.
                        Dispatcher.Invoke(() =>
                        {
                            this.ProgressBar.Progress = percent;
                            StatusMessages.Text = TranslateState(stateString);
                        });
                    }
                }
                else
                {
                    // Appended from the output-reader threads under the lock.
                    lock (this)
                    {
                        this.ErrorStatus += e.Data + Environment.NewLine;
                    }
                }
            }
        }

        /// <summary>
        /// The process reports its states as fixed English strings. Known ones are mapped to
        /// localized text, and any other string is shown unchanged.
        /// </summary>
        private string TranslateState(string stateString)
        {
            switch (stateString)
            {
                case "Correcting page orientations": return Properties.OCR.State_CorrectingPageOrientation;
                case "Performing character recognition": return Properties.OCR.State_PerformOCR;
                case "Correcting page orientation for language detection": return Properties.OCR.State_CorrectingForLangDetection;
                case "Detecting used languages": return Properties.OCR.State_DetectingLanguages;
                case "Extracting all pages": return Properties.OCR.State_ExtractingAllPages;
                case "Writing final file": return Properties.OCR.State_WritingFinalFile;
            }
            return stateString;
        }

        /// <summary>
        /// Only clears Waiting; the process later writes over the existing output path.
        /// </summary>
        private void OverwriteFileClick(object sender, RoutedEventArgs e)
        {
            OverwritePanel.Visibility = Visibility.Collapsed;
            Waiting = false;
        }
    }
}
