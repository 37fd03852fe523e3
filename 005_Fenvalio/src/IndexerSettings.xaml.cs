/*
 * Shows and edits indexer preferences and lets the user start a reindex through the index worker
 * service. The constructor loads the stored Settings into check boxes and two range sliders. It
 * then starts a timer that, together with visibility changes, queries the service over a named
 * pipe and enables or disables the reindex buttons. Slider positions and hour counts are converted
 * both ways by a linear scale whose top position stands for never, and the slider handlers show
 * the current position as hours, days, weeks or months. SaveIndexerSettings writes the controls
 * back into freshly loaded Settings, and Dispose stops the timer.
 */
using IndexCommons.Models;
using ServiceWire;
using ServiceWire.NamedPipes;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio
{
    /// <summary>
    /// Interaktionslogik für IndexerSettings.xaml
    /// </summary>
    public partial class IndexerSettings : UserControl, IDisposable
    {
        private bool disposed = false;
        /// <summary>
        /// Fires on a thread-pool thread, so every control change it triggers has to go through the
        /// Dispatcher; cleared on dispose.
        /// </summary>
        private System.Threading.Timer? ButtonUpdater;
        /// <summary>
        /// Taken with a zero timeout in SetButtons, so a call that arrives while another thread
        /// holds it is skipped rather than queued.
        /// </summary>
        private readonly object myLock = new object();
        /// <summary>
        /// Pipe name shared by the status query and both reindex commands.
        /// </summary>
        private const string IndexPipeName = "LuceneIndexPipeline";

        public IndexerSettings()
        {
            InitializeComponent();
            Settings setting = Settings.Load();
            // The stored value is a prevent flag, so the box shows its negation.
            IndexOnTheFly.IsChecked = !setting.PreventIndexingFilesOnTheFly;
            OnlyIndexOnIdle.IsChecked = setting.OnlyUseComputerWhenIdle;
            NotIndexWhenOnBattery.IsChecked = setting.PreventIndexingOnBattery;
            // Stored hours are turned into slider positions; see SetValueToElement for the scale.
            SetValueToElement(SliderDeleteItems, setting.HoursToDeleteCheck);
            SetValueToElement(SliderReindex, setting.HoursToFullReindex);
            // Indents the explanatory text by 1.2 times the configured font size, so the indent
            // grows with the user's font.
            LineText.Margin = new Thickness(setting.FontSize * 1.2, 0, 0, 0);
            LineText2.Margin = new Thickness(setting.FontSize * 1.2, 0, 0, 0);
            LineText3.Margin = new Thickness(setting.FontSize * 1.2, 0, 0, 0);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(IndexerSettings_IsVisibleChanged);

            // A due time of zero runs the first check at once, then every three seconds after
            // that.
            ButtonUpdater = new Timer(new TimerCallback(TimerCallback), this, TimeSpan.Zero, new TimeSpan(0, 0, 3));
        }

        /// <summary>
        /// The explicit path disposes the timer, while the finalizer path only drops the reference;
        /// repeat calls return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                ButtonUpdater?.Dispose();
            }
            ButtonUpdater = null;
            disposed = true;
        }

        ~IndexerSettings()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void TimerCallback(object state)
        {
            SetButtons();
        }

        private void IndexerSettings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetButtons();
        }
        /// <summary>
        /// Asks the service whether a reindex is running and puts the buttons and notices into one
        /// of three states: unreachable, busy or idle.
        /// </summary>
        private void SetButtons()
        {
            // With a zero timeout, a call made while another thread holds the lock schedules no
            // check; the lock is held only while the background task is queued.
            if (Monitor.TryEnter(myLock, 0))
            {
                try
                {
                    Task.Run(() =>
                    {
                        var isReindexing = false;
                        try
                        {
                            // Any failure here, including the service not listening on the pipe,
                            // lands in the catch below.
                            using (var client = new NpClient<IndexWorkerService.IReindex>(
                                    new NpEndPoint(IndexPipeName, 2500)))
                            {
                                isReindexing = client.Proxy.IsReindexing;
                            }
                        }
                        catch
                        {
                            // Service unreachable: both buttons are disabled and the service
                            // status notice is shown.
                            this.Dispatcher.Invoke(() =>
                            {
                                ReindexSmallButton.IsEnabled = false;
                                ReindexLargeButton.IsEnabled = false;
                                IndexerServiceStatus.Visibility = Visibility.Visible;
                                IndexerServiceAlreadyRunning.Visibility = Visibility.Collapsed;
                            });
                            return;
                        }
                        this.Dispatcher.Invoke(() =>
                        {
                            // Busy: buttons off and the already-running notice shown. Idle:
                            // buttons on and both notices hidden.
                            if (isReindexing)
                            {
                                ReindexSmallButton.IsEnabled = false;
                                ReindexLargeButton.IsEnabled = false;
                                IndexerServiceStatus.Visibility = Visibility.Collapsed;
                                IndexerServiceAlreadyRunning.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ReindexSmallButton.IsEnabled = true;
                                ReindexLargeButton.IsEnabled = true;
                                IndexerServiceStatus.Visibility = Visibility.Collapsed;
                                IndexerServiceAlreadyRunning.Visibility = Visibility.Collapsed;
                            }
                        });
                    });
                } finally
                {
                    Monitor.Exit(myLock);
                }
            }
        }

        /// <summary>
        /// Turns hours into a slider position by multiplying by 970/729.6, capped at 1000, the
        /// never position. Example: 24 hours gives about 31.9, and a stored 1000000 is capped to
        /// 1000.
        /// </summary>
        private void SetValueToElement(Syncfusion.Windows.Controls.Input.SfRangeSlider element, int settingValue)
        {
            double sliderValue = settingValue * 970.0 / 729.6;
            if (sliderValue > 1000) sliderValue = 1000;
            element.Value = sliderValue;
        }
        public void SaveIndexerSettings()
        {
            Settings settings = IndexCommons.Models.Settings.Load();
            // A null check state falls back to true, which for this inverted flag stores false.
            settings.PreventIndexingFilesOnTheFly = !(IndexOnTheFly.IsChecked ?? true);
            settings.OnlyUseComputerWhenIdle = OnlyIndexOnIdle.IsChecked ?? true;
            settings.PreventIndexingOnBattery = NotIndexWhenOnBattery.IsChecked ?? true;
            settings.HoursToDeleteCheck = CalcHoursFromSlider(SliderDeleteItems.Value);
            settings.HoursToFullReindex = CalcHoursFromSlider(SliderReindex.Value);
            settings.Save();
        }
        /// <summary>
        /// Rounds to the given precision and prints no decimals when the result is whole, otherwise
        /// one decimal in the current culture's format. Example: 2.238 becomes 2.2, and 3.04 rounds
        /// to 3.0 and prints as 3.
        /// </summary>
        private string ConvertNumber(double number, int precision = 1)
        {
            double doubleVal = Math.Round(number, precision);
            if ((doubleVal - Math.Truncate(doubleVal)) == 0)
            {
                return doubleVal.ToString("F0");
            }
            else
            {
                return doubleVal.ToString("F1");
            }
        }
        // convert an index in hours
        private int CalcHoursFromSlider(double val)
        {
            // Positions at or above 1000 map to 1000000 hours, the value SetValueToElement caps
            // back to 1000 and GetStringFromHours shows as never.
            if (val >= 1000) return 1000000;
            // Inverse of SetValueToElement, rounded to whole hours. Example: position 500 gives
            // 376.08, so 376 hours.
            double hours = 729.6 * val / 970;
            return (int)Math.Round(hours, 0);
        }

        private void DeletedIntervalChange(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Guards against the slider raising ValueChanged while InitializeComponent is still
            // building the tree, before this text element field is set.
            if (DeletedItemInterval != null)
            {
                string text = GetStringFromHours(e.NewValue);
                DeletedItemInterval.Text = text;
            }
        }
        /// <summary>
        /// Picks the unit by the rounded hours: below 24 it shows hours, below 168 days, below
        /// 729.6 weeks, otherwise months, dividing by that unit. Example: position 500 is 376
        /// hours, and 376/168 = 2.238 shows as 2.2 weeks. Position 1000 or more shows the never
        /// text.
        /// </summary>
        private string GetStringFromHours(double value)
        {
            int hours = CalcHoursFromSlider(value);
            string text = "";
            if (value >= 1000)
            {
                text = Fenvalio.Properties.Settings.Settings_Never;
            }
            else if (hours < 24)
            {
                text = ConvertNumber(hours, 0) + " " + Fenvalio.Properties.Settings.Settings_Hours;
            } else if (hours < 168)
            {
                text = ConvertNumber(hours / 24.0, 1) + " " + Fenvalio.Properties.Settings.Settings_Days;
            } else if (hours < 729.6)
            {
                text = ConvertNumber(hours / 168.0, 1) + " " + Fenvalio.Properties.Settings.Settings_Weeks;
            } else
            {
                text = ConvertNumber(hours / 729.6, 1) + " " + Fenvalio.Properties.Settings.Settings_Month;
            }
            return text;
        }

        private void ReindexValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same guard as in DeletedIntervalChange.
            if (ReindexInterval != null)
            {
                string text = GetStringFromHours(e.NewValue);
                ReindexInterval.Text = text;
            }
        }

        /// <summary>
        /// Runs on the UI thread and blocks until the pipe call returns; it sends false, where
        /// ReindexLarge sends true.
        /// </summary>
        private void ReindexSmall(object sender, RoutedEventArgs e)
        {
            using (var client = new NpClient<IndexWorkerService.IReindex>(
                    new NpEndPoint(IndexPipeName, 2500)))
            { 
                client.Proxy.ReindexFiles(false);
            }
        }

        private void ReindexLarge(object sender, RoutedEventArgs e)
        {
            using (var client = new NpClient<IndexWorkerService.IReindex>(
                    new NpEndPoint(IndexPipeName, 2500)))
            {
                client.Proxy.ReindexFiles(true);
            }
        }
    }
}
