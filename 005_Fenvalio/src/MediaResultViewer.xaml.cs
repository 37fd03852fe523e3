/*
 * Shows one media search result: it builds a delimited metadata string for the metadata tab, hands
 * the file to the player, and loads a cover image. SetResult starts a new progress id and runs two
 * background tasks, and each one does its UI work through the dispatcher. The cover task drops its
 * result if a newer SetResult has replaced CurrentResultId in the meantime. Failures in either
 * task are caught and show a "no preview" marker picked by NoPreviewType. InitDocument hides those
 * markers again, because SetResult never hides them itself.
 */
using IndexCommons.Lucene;
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using Fenvalio.Helper;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Fenvalio
{
    public partial class MediaResultViewer : UserControl
    {
        /// <summary>
        /// Chooses which "no preview" element ShowNoPreviewAvailable makes visible; All goes
        /// through the final else branch and shows the general marker.
        /// </summary>
        private enum NoPreviewType
        {
            Doc = 0,
            Meta = 1,
            All = 2
        }

        private MediaPlayer MediaPlayer = new MediaPlayer();

        public MediaResultViewer()
        {
            Logger.Debug("MediaResultViewer:MediaResultViewer:Init");
            InitializeComponent();
            Logger.Debug("MediaResultViewer:MediaResultViewer:Initialized");
            // Tab headers are filled from localized resources after InitializeComponent, because
            // the named text elements only exist once it has run.
            TabMetadataText.Inlines.Add(new Run(Properties.Resources.Resources_Metadata));
            TabPreviewText.Inlines.Add(new Run(Properties.Resources.Resources_Preview));
            Logger.Debug("MediaResultViewer:MediaResultViewer:Done");
        }

        public void StopAllPlayers()
        {
            Play.StopAllPlayers();
        }

        private string SearchTerm { get; set; }
        private Stream CurrentFile { get; set; }
        /// <summary>
        /// Id of the most recent SetResult call; the cover task compares its own id against it so
        /// that a slow load cannot overwrite the image of a newer result.
        /// </summary>
        private Guid CurrentResultId;

        /// <summary>
        /// Resets all three no-preview markers; a marker shown for an earlier result stays visible
        /// until this is called.
        /// </summary>
        public void InitDocument()
        {
            Logger.Debug("MediaResultViewer:InitDocument:Init");
            NoPreviewAvailable.Visibility = Visibility.Hidden;
            NoPreviewAvailableDoc.Visibility = Visibility.Hidden;
            NoPreviewAvailableMeta.Visibility = Visibility.Hidden;
            Logger.Debug("MediaResultViewer:InitDocument:Done");
        }

        public void SetBoxAndFontSize(double boxSize, double fontSize)
        {
            /* adjusting the font size gets triggered automatically by the font size change */
        }

        /// <summary>
        /// Settings and the Lucene searcher are loaded once per call and shared by both background
        /// tasks below.
        /// </summary>
        public void SetResult(MediaSearchResult document, string? searchterm)
        {
            Settings CurrentSettings = Settings.Load();
            LuceneSearcher LuceneSearcherForMetadata = ParserInitialization.GetLuceneSearcher(CurrentSettings);

            /* init progress Circle */
            SearchTerm = searchterm;
            // One id ties the progress circle's start and finish states together and marks this
            // call as the current result.
            var guid = Guid.NewGuid();
            CurrentResultId = guid;
            ProgressCircle.ClearProgressStates();
            ProgressCircle.Init(guid, true);
            ProgressCircle.SetProgressStatusStarted(guid);

            /* show control */
            Visibility = Visibility.Visible;


            /* Metadata */
            Task.Run(() =>
            {
                // The task hands all of its work straight to the UI thread at Render priority, so
                // the metadata is built on the UI thread and Task.Run only defers it.
                Dispatcher.Invoke(() =>
                {
                    /* Title */
                    ResultTitle.SetFilename(document.DocumentInfo.FullPath);

                    try
                    {
                        /* Details about the media file */
                        string data = document.DocumentInfo.Metadata;

                        // The format depends on length: 75 s gives "1:15", 90 minutes gives
                        // "1:30:00", and 25 hours gives "1.01:00:00", with the day count in front.
                        if (document.DocumentInfo.Duration != null)
                        {
                            string duration = "";
                            if (document.DocumentInfo.Duration.Value.TotalSeconds >= 3600 * 24)
                            {
                                duration = document.DocumentInfo.Duration.Value.ToString("d\\.hh\\:mm\\:ss");
                            }
                            else if (document.DocumentInfo.Duration.Value.TotalSeconds >= 3600)
                            {
                                duration = document.DocumentInfo.Duration.Value.ToString("h\\:mm\\:ss");
                            }
                            else
                            {
                                duration = document.DocumentInfo.Duration.Value.ToString("m\\:ss");
                            }
                            // Each field is added as pair delimiter, name, key/value delimiter and
                            // value, which is the format MetadataViewer.SetMetadata splits back
                            // into a dictionary; a name that already occurs in Metadata makes that
                            // split throw, and the catch below handles it.
                            data = data + " A8877721567C46519B1A265AC07541AB Duration A55A41705AB04C37948CC83924F28DCC " + duration;
                        }

                        if (document.DocumentInfo.Bitrate != null)
                        {
                            string bitrate = "";
                            // Values are treated as kBit/s: 320 gives "320 kBit/s", while 1500 is
                            // divided by 1000 and formatted with one decimal as "1.5 MBit/s".
                            if (document.DocumentInfo.Bitrate < 1000)
                            {
                                bitrate = document.DocumentInfo.Bitrate.ToString() + " kBit/s";
                            }
                            else
                            {
                                bitrate = (document.DocumentInfo.Bitrate.Value / 1000.0).ToString("F1") + " MBit/s";
                            }
                            data = data + " A8877721567C46519B1A265AC07541AB Bitrate A55A41705AB04C37948CC83924F28DCC " + bitrate;
                        }

                        if (document.DocumentInfo.SampleRate != null)
                        { data = data + " A8877721567C46519B1A265AC07541AB SampleRate A55A41705AB04C37948CC83924F28DCC " + document.DocumentInfo.SampleRate.ToString() + " kHz"; }

                        if (document.DocumentInfo.Channels != null)
                        { data = data + " A8877721567C46519B1A265AC07541AB Channels A55A41705AB04C37948CC83924F28DCC " + document.DocumentInfo.Channels.ToString(); }

                        if (document.DocumentInfo.Width != null)
                        { data = data + " A8877721567C46519B1A265AC07541AB Width A55A41705AB04C37948CC83924F28DCC " + document.DocumentInfo.Width.ToString() + " px"; }

                        if (document.DocumentInfo.Height != null)
                        { data = data + " A8877721567C46519B1A265AC07541AB Height A55A41705AB04C37948CC83924F28DCC " + document.DocumentInfo.Height.ToString() + " px"; }

                        // No document number is passed, because this data comes from the media
                        // info and not from an indexed document.
                        Metadata.SetMetadata(LuceneSearcherForMetadata, data, searchterm, null);

                        // The second argument tells the player whether the file is a video.
                        Play.SetResult(document.DocumentInfo.FullPath, document.DocumentInfo.FileType == FileType.Video.ToString());
                    }
                    catch
                    {
                        this.ShowNoPreviewAvailable(NoPreviewType.Meta);
                    }

                    // Runs after the try/catch, so the progress circle finishes even when the
                    // metadata or the player failed.
                    ProgressCircle.SetProgressStatusFinished(guid);
                    // The metadata tab is highlighted when any entry matched the search term.
                    TabMetadataColor.Background = Metadata.HasSearchResults ? Brushes.Yellow : Brushes.Transparent;
                }, DispatcherPriority.Render);
            });

            /* cover image */
            Task.Run(() =>
            {
                // The image stays null for video, for other types and after a failure; the
                // conversion below is still attempted, and if it throws, the document marker is
                // shown.
                byte[] image = null;
                Stream stream = null;
                Visibility visibilityPlayWindow = Visibility.Visible;

                try
                {
                    // For EPUB, the cover is the content returned by the compressed file stream,
                    // and the player is hidden.
                    if (document.DocumentInfo.FileType == FileType.Epub.ToString())
                    {
                        using (StreamCascade scFile = CompressedFileReader.OpenCompressedFileStream(document.DocumentInfo.FullPath, CancellationToken.None))
                        {
                            image = scFile.GetFileContent();
                        }

                        visibilityPlayWindow = Visibility.Hidden;
                    }
                    else if (document.DocumentInfo.FileType == FileType.Audio.ToString())
                    {
                        // For audio, the cover comes from the searcher's media info, and the
                        // player stays visible.
                        image = LuceneSearcherForMetadata.RetrieveCoverImageMediaInfo(document.DocumentInfo);

                        visibilityPlayWindow = Visibility.Visible;
                    }
                    else if (document.DocumentInfo.FileType == FileType.Video.ToString())
                    {
                        /* Could get a VideoDocument with a frame as a cover, but right now the Play window shows the stream anyway */
                        visibilityPlayWindow = Visibility.Visible;
                    }
                    else
                    {
                        visibilityPlayWindow = Visibility.Hidden;
                    }
                }
                catch
                {
                    // Called from the background thread; ShowNoPreviewAvailable moves itself onto
                    // the UI thread.
                    this.ShowNoPreviewAvailable(NoPreviewType.Doc);
                }

                Dispatcher.Invoke(() =>
                {
                    // A newer SetResult has started in the meantime, so this image and the player
                    // visibility belong to an old result and are dropped.
                    if (guid != CurrentResultId)
                    {
                        return;
                    }
                    try
                    {
                        BitmapImage bitmap = PDFResultViewer.GetImage(image);
                        CoverImage.Source = bitmap;
                    }
                    catch
                    {
                        this.ShowNoPreviewAvailable(NoPreviewType.Doc);
                    }

                    // The player visibility is applied even when the image failed, so video and
                    // audio can still be played.
                    Play.Visibility = visibilityPlayWindow;

                });
            });
        }

        private void ShowNoPreviewAvailable(NoPreviewType type)
        {
            // Uses Dispatcher.Invoke so it can be called from the background tasks as well as from
            // the UI thread.
            Dispatcher.Invoke(() =>
            {
                if (type == NoPreviewType.Doc)
                { NoPreviewAvailableDoc.Visibility = Visibility.Visible; }
                else if (type == NoPreviewType.Meta)
                { NoPreviewAvailableMeta.Visibility = Visibility.Visible; }
                else
                { NoPreviewAvailable.Visibility = Visibility.Visible; }
            });
        }
    }
}
