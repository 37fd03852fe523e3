using Fenvalio.Properties;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace Fenvalio
{
    public partial class WaitCircle : UserControl
    {
        /// <summary>
        /// Per-request lifecycle: Start, then Shown, then Final. Once Final, a late show request
        /// for the same id is ignored.
        /// </summary>
        private enum ProgressState
        {
            Start = 0,
            Shown = 1,
            Final = 2,
        }

        /// <summary>
        /// Serialises show and hide decisions, so a check-then-set in the show path can't
        /// interleave with a hide.
        /// </summary>
        private object ProgressBarLock = new object();
        private Dictionary<Guid, ProgressState> ProgressStateInfo { get; set; } = new Dictionary<Guid, ProgressState>();

        public WaitCircle()
        {
            InitializeComponent();
            LabelWaitMoment.Content = Fenvalio.Properties.Resources.Resources_WaitMoment;
        }

        /// <summary>
        /// Clears the progressstates
        /// </summary>
        public void ClearProgressStates()
        {
            // The dictionary itself is the lock for its own reads and writes. This is separate
            // from ProgressBarLock.
            lock (this.ProgressStateInfo)
            {
                this.ProgressStateInfo.Clear();
            }
        }

        /// <summary>
        /// Sets the progressstates
        /// </summary>
        /// <param name="id"></param>
        /// <param name="state"></param>
        private void SetProgressState(Guid id, ProgressState state)
        {
            lock (this.ProgressStateInfo)
            {
                ProgressStateInfo[id] = state;
            }
        }

        /// <summary>
        /// Gets the current progressstates
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private ProgressState GetProgressState(Guid id)
        {
            lock (this.ProgressStateInfo)
            {
                // Ids never registered count as Start, so they can still be shown.
                return this.ProgressStateInfo.ContainsKey(id) ? ProgressStateInfo[id] : ProgressState.Start;
            }
        }

        /// <summary>
        /// Initializes this control
        /// </summary>
        /// <param name="id"></param>
        /// <param name="showStatic">Flag indicating whether or not to show the static text</param>
        public void Init(Guid id, bool showStatic = false)
        {
            // Shared by all ids: the last Init call decides whether the show and hide calls use the static text
            // or the progress bar.
            ShowStaticText = showStatic;
            this.SetProgressState(id, ProgressState.Start);
        }

        public void SetProgressStatusFinished(Guid id)
        {
            if (ShowStaticText)
            {
                lock (this.ProgressBarLock)
                {
                    // No dispatcher hop here, so the static-text path must be called on the UI
                    // thread.
                    this.SetProgressState(id, ProgressState.Final);
                    StaticTextLabel.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Marshalled to the UI thread because this may be called from a worker, and the
                // bar belongs to the dispatcher.
                ProgressBarSearch.Dispatcher.Invoke(() =>
                {
                    lock (this.ProgressBarLock)
                    {
                        this.SetProgressState(id, ProgressState.Final);
                        ProgressBarSearch.Visibility = Visibility.Hidden;
                    }
                });
            }
        }

        public bool ShowStaticText { get; set; }

        public void SetProgressStatusStarted(Guid id)
        {
            if (ShowStaticText)
            {
                lock (ProgressBarLock)
                {
                    // If SetProgressStatusFinished already marked this id Final, the static text stays hidden.
                    if (this.GetProgressState(id) != ProgressState.Final)
                    {
                        this.SetProgressState(id, ProgressState.Shown);
                        StaticTextLabel.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                Task.Run(() => 
                {
                    // Delays showing the bar by 500 ms, so a SetProgressStatusFinished call within that window keeps it
                    // hidden for short operations.
                    Thread.Sleep(500);
                    ProgressBarSearch.Dispatcher.Invoke(() =>
                    {
                        lock (ProgressBarLock)
                        {
                            // Checked again after the delay, so a hide that happened while waiting
                            // wins over the late show.
                            if (this.GetProgressState(id) != ProgressState.Final)
                            {
                                this.SetProgressState(id, ProgressState.Shown);
                                ProgressBarSearch.Visibility = Visibility.Visible;
                            }
                        }
                    });
                });
            }
        }
    }
}
