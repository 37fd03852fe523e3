/*
 * Plays one media file inside this control, using a MediaElement placed in MasterGrid for video
 * and a window-less MediaPlayer for audio. SetResult records the file and its kind.
 * CreateMediaPlayer then tears down any old player and builds a new one on the dispatcher, taking
 * its source from GetSource, which may unpack the file to a temporary clone. A 200 ms timer polls
 * the active player's position to update the time text and the per-mille slider, and reads the
 * duration once the media reports it. Slider drags and clicks seek the other way, and reaching the
 * end rebuilds the player so it can be replayed.
 */
using IndexCommons.Utils;
using IndexCommons.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using Syncfusion.Windows.Controls.Input;
using System.Threading;

namespace Fenvalio
{
    public partial class MediaPlayerWithControls : UserControl
    {
        // User interaction state flags
        private bool Dragging { get; set; }
        private bool IsMouseDown { get; set; }
        /// <summary>
        /// True between StartPlayback and PausePlayback or StopPlayback; it decides what the
        /// play/pause button does and which of its two icons is visible.
        /// </summary>
        private bool IsPlaying { get; set; }
        /// <summary>
        /// Selects the player type in CreateMediaPlayer: a MediaElement when true, a MediaPlayer
        /// otherwise.
        /// </summary>
        private bool IsVideo { get; set; }

        public MediaPlayerWithControls()
        {
            InitializeComponent();

            // The timer runs for the control's whole lifetime; its ticks do nothing until a player
            // exists.
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Tick += Timer_Tick;
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            Timer.Start();

            Dragging = false;
            IsMouseDown = false;
            IsPlaying = false;
            IsVideo = false;

            Pause.Visibility = Visibility.Hidden;
            Play.Visibility = Visibility.Visible;
        }

        #region Auto updates of toolbar

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Reads the position from whichever player exists, preferring the video element; null
            // means no media is loaded yet.
            TimeSpan? span = MediaPlayerElement != null ? MediaPlayerElement.Position : MediaPlayer != null ? (TimeSpan?)MediaPlayer.Position : (TimeSpan?)null;
            if (span != null)
            {
                // Called on every tick because the duration is only known after the media opens;
                // InitDuration stops querying once it has one.
                InitDuration();

                PositionDisplay.Text = span.Value.ToString(@"h\:mm\:ss");

                // Leave the slider alone while the user holds or drags it, otherwise the thumb
                // would jump back under the cursor.
                if (!Dragging && !IsMouseDown)
                {
                    SetSliderPosition(span.Value);
                }
            }
        }
        System.Windows.Threading.DispatcherTimer Timer { get; set; }
        Duration? MediaDuration { get; set; }
        DateTime LastUpdate { get; set; }
        string MediaFilename { get; set; }

        public void SetResult(string filename, bool video)
        {
            // Resetting LastUpdate also blocks slider-driven seeks for the first second after new
            // media is set.
            this.LastUpdate = DateTime.Now;
            this.MediaFilename = filename;
            this.IsVideo = video;

            PlaybackInfo.Visibility = IsVideo ? Visibility.Visible : Visibility.Hidden;

            // CreateMediaPlayer resets IsPlaying only later on the dispatcher, so the buttons are
            // reset here at once as well.
            CreateMediaPlayer();
            IsPlaying = false;
            Pause.Visibility = Visibility.Hidden;
            Play.Visibility = Visibility.Visible;
        }

        #endregion Auto updates of toolbar


        #region Slider


        private void ToolbarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DateTime Now = DateTime.Now;
            if ((Now - this.LastUpdate).TotalMilliseconds > 1000) // Prevent slider from updating too frequently
            {
                this.LastUpdate = Now;
                // Seeks at most once per 1000 ms measured from LastUpdate; changes inside that
                // window are dropped, not queued.
                SetVideoPosition(e.NewValue);
            }
        }

        private void SetSliderPosition(TimeSpan span)
        {
            if (MediaDuration != null && MediaDuration.Value.HasTimeSpan)
            {
                // The slider works in thousandths of the duration: 30 s into a 120 s file gives
                // 30000 * 1000 / 120000 = 250.
                SliderControl.Value = span.TotalMilliseconds * 1000 / MediaDuration.Value.TimeSpan.TotalMilliseconds;
            }
        }

        private void SetVideoPosition(double sliderPosition)
        {
            // Refreshes the duration first so a seek can work before the timer has picked it up.
            InitDuration();

            if (MediaDuration != null && MediaDuration.Value.HasTimeSpan)
            {
                if (MediaPlayerElement != null)
                {
                    // Inverse of SetSliderPosition: a value of 250 on a 120 s file gives 250 /
                    // 1000 * 120 s = 30 s.
                    MediaPlayerElement.Position = sliderPosition / 1000 * MediaDuration.Value.TimeSpan;
                }
                if (MediaPlayer != null)
                {
                    MediaPlayer.Position = sliderPosition / 1000 * MediaDuration.Value.TimeSpan;
                }
            }
        }

        private void InitDuration()
        {
            // If we don't have a duration, try and grab it from the media
            if (MediaDuration == null || !MediaDuration.Value.HasTimeSpan)
            {
                if (MediaPlayerElement != null)
                {
                    // NaturalDuration has no TimeSpan until the media is opened, so MediaDuration
                    // may stay without one and the next call tries again.
                    MediaDuration = MediaPlayerElement.NaturalDuration;
                }
                else if (MediaPlayer != null)
                {
                    MediaDuration = MediaPlayer.NaturalDuration;
                }
                if (MediaDuration != null && MediaDuration.Value.HasTimeSpan)
                {
                    // The slider and playback info become usable only once a real length is known;
                    // CreateMediaPlayer disables the slider again for new media.
                    DurationDisplay.Text = MediaDuration.Value.TimeSpan.ToString(@"h\:mm\:ss");
                    PlaybackInfo.Visibility = Visibility.Visible;
                    SliderControl.IsEnabled = true;
                }

                
            }
        }

        #endregion Slider

        #region Playback controls

        private void MediaLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Raised for the video element once it is in the visual tree, giving the duration an
            // early chance before the next timer tick.
            InitDuration();
        }


        private void MediaOpened(object sender, EventArgs e)
        {
            // Raised for the audio player once its file is open, which is when its NaturalDuration
            // gains a TimeSpan.
            InitDuration();
        }


        private void SliderDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Seek to where the thumb was released, then let the timer drive the slider again.
            SetVideoPosition(SliderControl.Value);
            Dragging = false;
        }


        private void SliderDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            Dragging = true;
        }


        private void MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Seeks before clearing IsMouseDown so the timer cannot overwrite the slider value
            // first.
            SetVideoPosition(this.SliderControl.Value);
            this.IsMouseDown = false;
            this.SliderControl.ReleaseMouseCapture();
        }
        

        private void MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsMouseDown = true;
            // Capturing the mouse routes the matching MouseUp here even if the button is released
            // outside the slider.
            SliderControl.CaptureMouse();
        }

        private void PlayPauseButtonClick(object sender, RoutedEventArgs e)
        {
            if (IsPlaying)
            {
                PausePlayback();
            }
            else
            {
                StartPlayback();
            }
        }

        private void StartPlayback()
        {
            // Only one player is non-null at a time, because CreateMediaPlayer builds one kind
            // after StopAllPlayers clears both.
            if (MediaPlayerElement != null)
            {
                MediaPlayerElement.Play();
            }
            if (MediaPlayer != null)
            {
                MediaPlayer.Play();
            }
            IsPlaying = true;
            Pause.Visibility = Visibility.Visible;
            Play.Visibility = Visibility.Hidden;
        }

        private void PausePlayback()
        {
            if (MediaPlayerElement != null)
            {
                MediaPlayerElement.Pause();
            }
            if (MediaPlayer != null)
            {
                MediaPlayer.Pause();
            }
            IsPlaying = false;
            Pause.Visibility = Visibility.Hidden;
            Play.Visibility = Visibility.Visible;
        }

        private void StopPlayback()
        {
            if (MediaPlayerElement != null)
            {
                MediaPlayerElement.Stop();
            }
            if (MediaPlayer != null)
            {
                MediaPlayer.Stop();
            }
            IsPlaying = false;
            // Unlike pausing, stopping also hides the time and slider panel; InitDuration shows it
            // again when the rebuilt player reports its duration.
            PlaybackInfo.Visibility = Visibility.Hidden;
            Pause.Visibility = Visibility.Hidden;
            Play.Visibility = Visibility.Visible;
        }

        private void PlaybackFinished(object sender, RoutedEventArgs e)
        {
            StopPlayback();
            // A fresh player is built from the same file so playback can start again from zero.
            CreateMediaPlayer();
        }

        private void PlayerPlaybackFinished(object sender, EventArgs e)
        {
            StopPlayback();
            CreateMediaPlayer();
        }





        StreamCascade CurrentStreamCascade { get; set; }

        /// <summary>
        /// Returns a URI the player can open, or null when the compressed source cannot be opened.
        /// Each call first deletes the previous call's temporary clone, so at most one clone exists
        /// at a time.
        /// </summary>
        private Uri GetSource()
        {
            if (this.CurrentTempFile != null)
            {
                StreamCascade.DeleteTemporaryClone(this.CurrentTempFile);
                this.CurrentTempFile = null;
            }

            if (File.Exists(this.MediaFilename)) // simple case, first: we have an actual file that we can access directly
            {
                this.CurrentStreamCascade = null;
                return new Uri(this.MediaFilename);
            }

            // else: we have a compresed file or delayed source. Need to copy to a temorary folder
            if(this.CurrentStreamCascade != null)
            {
                // The previous cascade is disposed before a new one is opened so its resources are
                // released.
                this.CurrentStreamCascade.Dispose();
                this.CurrentStreamCascade = null;
            }

            // Opening a file can result in exceptions but that is unnatural. Could raise an alert (see search for "exited with exit code" for example)
            this.CurrentStreamCascade = CompressedFileReader.OpenCompressedFileStream(this.MediaFilename, CancellationToken.None);
            if (this.CurrentStreamCascade == null)
                return null;
            // The player needs a real path, so the contents are cloned to a temporary file that
            // the next GetSource call deletes.
            this.CurrentTempFile = this.CurrentStreamCascade.GetFilenameOfTemporaryClone(this.MediaFilename);

            return new Uri(this.CurrentTempFile);
        }

        MediaElement MediaPlayerElement { get; set; }
        System.Windows.Media.MediaPlayer MediaPlayer { get; set; }
        string CurrentTempFile { get; set; }

        private void CreateMediaPlayer()
        {
            // Old players are removed synchronously, so nothing keeps playing while the new one is
            // queued.
            StopAllPlayers();

            // Building is deferred to the dispatcher at Render priority, and the state below is
            // reset inside it so it applies to the new media.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SliderControl.Value = 0;
                SliderControl.IsEnabled = false;
                // Clearing the duration makes InitDuration read it afresh from the new player.
                MediaDuration = null;
                IsPlaying = false;

                if (IsVideo)
                {
                    MediaPlayerElement = new System.Windows.Controls.MediaElement();
                    MediaPlayerElement.MediaEnded += PlaybackFinished;
                    MediaPlayerElement.Loaded += MediaLoaded;
                    Grid.SetRow(MediaPlayerElement, 0);
                    MediaPlayerElement.Source = GetSource();
                    // Manual behavior makes the element wait for explicit Play, Pause and Stop
                    // calls instead of starting on its own.
                    MediaPlayerElement.LoadedBehavior = MediaState.Manual;

                    MasterGrid.Children.Add(MediaPlayerElement);                    
                }
                else
                {
                    MediaPlayer = new System.Windows.Media.MediaPlayer();

                    MediaPlayer.MediaEnded += PlayerPlaybackFinished;
                    MediaPlayer.MediaOpened += MediaOpened;


                    MediaPlayer.Open(GetSource());
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        public void StopAllPlayers()
        {
            // The element is detached from MasterGrid before being dropped so its video does not
            // stay on screen.
            if (MasterGrid.Children.Contains(MediaPlayerElement))
            {
                MasterGrid.Children.Remove(MediaPlayerElement);
            }

            if (MediaPlayer != null)
            {
                MediaPlayer.Stop();
                MediaPlayer = null;
            }

            if (MediaPlayerElement != null)
            {
                MediaPlayerElement.Stop();
                MediaPlayerElement = null;
            }
        }

        #endregion Playback controls
    }
}
