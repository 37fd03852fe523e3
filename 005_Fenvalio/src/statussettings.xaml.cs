/*
 * Shows the live state of the indexer Windows service and the number of indexed documents and
 * media files, and lets the user start or stop that service. A DispatcherTimer is created on the
 * first Loaded event and stopped on Unloaded. On each tick it polls the service status and the
 * Lucene index counts, colours the status label and enables the button that fits the state. Start
 * and Stop launch an elevated helper process and lock both buttons for ten seconds, so polling
 * cannot re-enable them while the service changes state.
 */
using IndexCommons.Models;
using IndexCommons.Parser;
using ServiceWire;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Text.Json;
using Fenvalio.Properties;
using IndexCommons.Lucene;
using System.ServiceProcess;
using Syncfusion.Windows.Controls;
using Syncfusion.XlsIO;
using System.Windows.Threading;

namespace Fenvalio
{
    public partial class StatusSettings : UserControl
    {
        /// <summary>
        /// Maps service states to buttons: Running enables only Stop, Stopped enables only Start,
        /// and Other disables both.
        /// </summary>
        private enum ButtonState
        {
            Running,
            Stopped,
            Other
        }


        /// <summary>
        /// Built once from the stored settings and reused on every tick to count the indexed
        /// documents and media.
        /// </summary>
        private LuceneSearcher timerInfo;


        /// <summary>
        /// Created lazily in the Loaded handler, so repeated Loaded events reuse one timer instead
        /// of subscribing Timer_Tick again.
        /// </summary>
        private DispatcherTimer timer = null;
        private object lockItem = new object();
        /// <summary>
        /// Moment before which EnableButtons leaves the buttons alone; it starts at construction
        /// time, so the first tick can set them at once.
        /// </summary>
        private DateTime BlockedUntil = DateTime.Now;
        public StatusSettings()
        {
            InitializeComponent();
            this.Unloaded += StatusSettings_Unloaded;
            this.Loaded += StatusSettings_Loaded;
        }

        private void StatusSettings_Loaded(object sender, RoutedEventArgs e)
        {
            if (timer is null)
            {
                timerInfo = ParserInitialization.GetLuceneSearcher(IndexCommons.Models.Settings.Load());
                timer = new DispatcherTimer();
                timer.Tick += Timer_Tick;
                // The first tick comes after 100 ms so the status appears almost immediately; the
                // tick handler then slows polling to five seconds.
                timer.Interval = TimeSpan.FromMilliseconds(100);
            }
            timer.Start();
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            try
            {
                // This only raises the interval, so once it is five seconds the check does
                // nothing.
                if (timer.Interval < TimeSpan.FromSeconds(5))
                    timer.Interval = TimeSpan.FromSeconds(5);

                var indexInfo = IndexState.Load();

                var indexComplete = indexInfo.FullIndexComplete == true;
                 // Any exception from loading state, counting or querying the service is caught
                 // below and ignored, so that tick's update is skipped and the labels keep their
                 // previous values.
                 var mediaCount = timerInfo.GetTotalCountOfDocuments(IndexType.Media);
                 var docCount = timerInfo.GetTotalCountOfDocuments(IndexType.Documents);

                // A new controller is made on each tick and refreshed, so Status reports the
                // service's current state.
                ServiceController service = new ServiceController();
                service.ServiceName = "FenvalioIndexerService";
                service.Refresh();

                var state = service.Status;
                // The resource key is built from the enum name, so Running looks up
                // Settings_Running; ResourceManager returns null for a state without an entry,
                // which leaves the label empty.
                var message = Fenvalio.Properties.Settings.ResourceManager.GetString("Settings_" + state.ToString(), Fenvalio.Properties.Settings.Culture);
                Brush background = Brushes.Black;
                switch (state)
                {
                    case ServiceControllerStatus.Running:
                        background = Brushes.Green;
                        EnableButtons(ButtonState.Running);
                        break;

                    case ServiceControllerStatus.Paused:
                        background = Brushes.Orange;
                        EnableButtons(ButtonState.Other);
                        break;

                    case ServiceControllerStatus.Stopped:
                        background = Brushes.Red;
                        EnableButtons(ButtonState.Stopped);
                        break;

                    // Pending states such as StartPending keep the black foreground and disable
                    // both buttons until a stable state is reported.
                    default:
                        EnableButtons(ButtonState.Other);
                        break;
            }
                BoxIndexerStatus.Content = message;
                BoxIndexerStatus.Foreground = background;

                BoxIndexerIndexedDocuments.Content = docCount;
                BoxIndexerIndexedMedia.Content = mediaCount;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stops polling while the control is off screen; the next Loaded restarts the same timer.
        /// </summary>
        private void StatusSettings_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }


        /// <summary>
        /// EnableButtons compares against BlockedUntil, so ticks inside this window leave both
        /// buttons disabled. A click at time t keeps them off until the first tick after t plus 10
        /// s, which with 5 s polling can be up to about 15 s.
        /// </summary>
        private void BlockButtons()
        {
            lock (lockItem)
            {
                BlockedUntil = DateTime.Now.AddSeconds(10);
                StopServiceButton.IsEnabled = false;
                StartServiceButton.IsEnabled = false;
            }
        }

        private void EnableButtons(ButtonState state)
        {
            lock (lockItem)
            {
                if (DateTime.Now > BlockedUntil)
                {
                    StopServiceButton.IsEnabled = state == ButtonState.Running;
                    StartServiceButton.IsEnabled = state == ButtonState.Stopped;
                }
            }
        }
        private void StartService(object sender, RoutedEventArgs e)
        {
            BlockButtons();
            // Both buttons stay blocked for the full ten seconds even when the elevation prompt is
            // declined and nothing is started.
            StartProcess("start");
        }

        private void StopService(object sender, RoutedEventArgs e)
        {
            BlockButtons();
            StartProcess("stop");
        }

        /// <summary>
        /// UseShellExecute with the "runas" verb asks Windows for elevation through a UAC prompt;
        /// if the user declines, Start throws and the request is dropped.
        /// </summary>
        private void StartProcess(string parameter)
        {
            using (var p = new Process())
            {
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.Verb = "runas";
                p.StartInfo.FileName = "StartStopService.exe";
                p.StartInfo.ArgumentList.Add(parameter);
                p.StartInfo.CreateNoWindow = true;

                try
                {
                    p.Start();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }
        }
    }
}
