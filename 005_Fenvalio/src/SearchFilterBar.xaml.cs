/*
 * A filter bar with date-from, date-to, location, file-type, size and sort selectors. The
 * constructor fills the sort and size lists, sizes each drop-down to its widest text using the
 * saved font size, and restores the saved filter settings. Any selection change writes the current
 * filters back to the stored settings, passes each date control's time to the other, and raises
 * SelectionChanged. SearchSettings is the two-way bridge between the controls and a
 * SearchFilterSettings object, and GetCurrentSearchOptions converts that object into SearchOptions
 * for a search.
 */
using IndexCommons;
using IndexCommons.Models;
using Fenvalio.BasicControls;
using Fenvalio.Helper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fenvalio
{
    /// <summary>
    /// Interaktionslogik für SearchFilterBar.xaml
    /// </summary>
    public partial class SearchFilterBar : UserControl
    {
        public SearchFilterBar()
        {
            InitializeComponent();
            DateFrom.SelectionChanged += AnySelectionChanged;
            DateTo.SelectionChanged += AnySelectionChanged;
            LocationSelector.SelectionChanged += AnySelectionChanged;
            FileTypeSelector.SelectionChanged += AnySelectionChanged;
            SortCriteriaBox.SelectionChanged += AnySelectionChanged;
            FileSizeSelector.SelectionChanged += AnySelectionChanged;
            // The order of these items is the display order; SetSortCriteria finds an item by its
            // SortCriteria value, not by its position.
            SortCriteriaBox.Items.Add(new SortComboBoxItem(Properties.FilterBar.FilterBar_SortBestResult, SortCriteria.BestResult));
            SortCriteriaBox.Items.Add(new SortComboBoxItem(Properties.FilterBar.FilterBar_SortDateLatestFirst, SortCriteria.DateLatesFirst));
            SortCriteriaBox.Items.Add(new SortComboBoxItem(Properties.FilterBar.FilterBar_SortDateOldestFirst, SortCriteria.DateOldestFirst));
            SortCriteriaBox.Items.Add(new SortComboBoxItem(Properties.FilterBar.FilterBar_SortFilenameAZ, SortCriteria.NameAZ));
            SortCriteriaBox.Items.Add(new SortComboBoxItem(Properties.FilterBar.FilterBar_SortFilenameZA, SortCriteria.NameZA));
            SortCriteriaBox.Items.Add(new SortComboBoxItem(Properties.FilterBar.FilterBar_SortFolderAZ, SortCriteria.PathAZ));
            SortCriteriaBox.Items.Add(new SortComboBoxItem(Properties.FilterBar.FilterBar_SortFolderZA, SortCriteria.PathZA));
            SortCriteriaBox.Items.Add(new SortComboBoxItem(Properties.FilterBar.FilterBar_SortSizeSmallestFirst, SortCriteria.SizeSmallestFirst));
            SortCriteriaBox.Items.Add(new SortComboBoxItem(Properties.FilterBar.FilterBar_SortSizeLargestFirst, SortCriteria.SizeBiggestFirst));

            // Loaded once here, both for the font size used in measuring and for the filter
            // settings restored at the end of the constructor.
            var settings = Settings.Load();
            // Must be set before the GetMaxSize calls below, since they measure text with this
            // element's font.
            DefaultFontSize.FontSize = settings.FontSize;

            SortCriteriaBox.ContainerWidth = GetMaxSize(
                new string[]
                {
                    Properties.FilterBar.FilterBar_SortBestResult,
                    Properties.FilterBar.FilterBar_SortDateLatestFirst,
                    Properties.FilterBar.FilterBar_SortDateOldestFirst,
                    Properties.FilterBar.FilterBar_SortFilenameAZ,
                    Properties.FilterBar.FilterBar_SortFilenameZA,
                    Properties.FilterBar.FilterBar_SortFolderAZ,
                    Properties.FilterBar.FilterBar_SortFolderZA,
                    Properties.FilterBar.FilterBar_SortSizeSmallestFirst,
                    Properties.FilterBar.FilterBar_SortSizeLargestFirst
                });

            // Each size label is measured together with its size text, so this single width fits
            // the widest combination; it is passed to every size item.
            double maxSizeSize = GetMaxSize(
                new string[]
                {
                    Properties.FilterBar.FilterBar_FileSizeAll,
                    Properties.FilterBar.FilterBar_FileSizeTiny + Properties.FilterBar.FilterBar_SizeTiny,
                    Properties.FilterBar.FilterBar_FileSizeSmall + Properties.FilterBar.FilterBar_SizeSmall,
                    Properties.FilterBar.FilterBar_FileSizeMedium + Properties.FilterBar.FilterBar_SizeMedium,
                    Properties.FilterBar.FilterBar_FileSizeLarge + Properties.FilterBar.FilterBar_SizeLarge,
                    Properties.FilterBar.FilterBar_FileSizeHuge + Properties.FilterBar.FilterBar_SizeHuge,
                });

            // The item for all sizes has an empty size text.
            FileSizeSelector.Items.Add(new FileSizeComboBoxItem(Properties.FilterBar.FilterBar_FileSizeAll, "", maxSizeSize, FileSize.All));
            FileSizeSelector.Items.Add(new FileSizeComboBoxItem(Properties.FilterBar.FilterBar_FileSizeTiny, Properties.FilterBar.FilterBar_SizeTiny	, maxSizeSize, FileSize.Tiny));
            FileSizeSelector.Items.Add(new FileSizeComboBoxItem(Properties.FilterBar.FilterBar_FileSizeSmall, Properties.FilterBar.FilterBar_SizeSmall, maxSizeSize, FileSize.Small));
            FileSizeSelector.Items.Add(new FileSizeComboBoxItem(Properties.FilterBar.FilterBar_FileSizeMedium, Properties.FilterBar.FilterBar_SizeMedium, maxSizeSize, FileSize.Medium));
            FileSizeSelector.Items.Add(new FileSizeComboBoxItem(Properties.FilterBar.FilterBar_FileSizeLarge, Properties.FilterBar.FilterBar_SizeLarge, maxSizeSize, FileSize.Large));
            FileSizeSelector.Items.Add(new FileSizeComboBoxItem(Properties.FilterBar.FilterBar_FileSizeHuge, Properties.FilterBar.FilterBar_SizeHuge, maxSizeSize, FileSize.Huge));

            // Unlike the width above, the drop-down width is measured from the labels alone,
            // without their size texts.
            FileSizeSelector.ContainerWidth = GetMaxSize(
                new string[]
                {
                    
                    Properties.FilterBar.FilterBar_FileSizeAll,
                    Properties.FilterBar.FilterBar_FileSizeTiny,
                    Properties.FilterBar.FilterBar_FileSizeSmall,
                    Properties.FilterBar.FilterBar_FileSizeMedium,
                    Properties.FilterBar.FilterBar_FileSizeLarge,
                    Properties.FilterBar.FilterBar_FileSizeHuge
                });

            // These selectors supply their own texts; a null or empty list makes GetMaxSize return
            // 80.
            DateFrom.ContainerWidth = GetMaxSize(DateFrom.TextItems);
            DateTo.ContainerWidth = GetMaxSize(DateTo.TextItems);
            LocationSelector.ContainerWidth = GetMaxSize(LocationSelector.RootTextItems);
            FileTypeSelector.ContainerWidth = GetMaxSize(FileTypeSelector.RootTextItems);


            // Restored last, after the size and sort items exist, so SetFileSize and
            // SetSortCriteria can find matching items.
            SearchSettings = settings.SearchFilterSettings;
        }

        /// <summary>
        /// Width for the widest string: measured width times 1.3 plus 15, e.g. a 100-pixel text
        /// gives 145; a null or empty array gives 80.
        /// </summary>
        private double GetMaxSize(string[] items)
        {
            if (items == null || !items.Any())
                return 80;

            Typeface typeface = new Typeface(DefaultFontSize.FontFamily,
                DefaultFontSize.FontStyle,
                DefaultFontSize.FontWeight,
                DefaultFontSize.FontStretch);


            return items.Select(x => PathShortener.MeasureString(DefaultFontSize, typeface, x) * 1.3 + 15).Max();
        }


        /// <summary>
        /// Reads the getter, which builds a fresh snapshot from the controls, then converts the
        /// file type path into extensions and the date infos into DateTime values.
        /// </summary>
        public SearchOptions GetCurrentSearchOptions()
        {
            var options = SearchSettings;
            var searchOptions = new SearchOptions
            {
                FileTypes = FileTypeSelector.GetExtensionsForFileType(options.FileType),
                Start = DateFromToControl.ConvertTimeToDateTime(options.FromInfo),
                End = DateFromToControl.ConvertTimeToDateTime(options.ToInfo),
                FileSize = options.FileSize,
                Path = options.SearchPath,
                SortCriteria = options.SortCriteria
            };
            return searchOptions;
        }



        /// <summary>
        /// The getter builds a new object from the controls on each call; the setter pushes a saved
        /// object back into the controls.
        /// </summary>
        public SearchFilterSettings SearchSettings
        {
            get
            {
                var options = new SearchFilterSettings
                {
                    FromInfo = DateFrom.GetTime(),
                    ToInfo = DateTo.GetTime()
                };
                // The selected date is copied only when the date control returned time info.
                if (options.FromInfo != null)
                    options.FromInfo.SelectedDate = DateFrom.UsedDate;

                if (options.ToInfo != null)
                    options.ToInfo.SelectedDate = DateTo.UsedDate;

                options.FileType = FileTypeSelector.GetPath(x => (x.UserData as FileTypeInfo)?.FileTypePath);
                options.SearchPath = LocationSelector.GetPath(x => (x.UserData as FolderNodeInfo)?.FolderName);
                // With no selection, the size falls back to All and the sort to BestResult.
                options.FileSize = (FileSizeSelector.CurrentSelection as FileSizeComboBoxItem)?.Size ?? FileSize.All;
                options.SortCriteria = (SortCriteriaBox.CurrentSelection as SortComboBoxItem)?.SortCriteria ?? SortCriteria.BestResult;

                return options;
            }
            set
            {
                DateFrom.SetTime(value.FromInfo);
                // A null FromInfo makes the used date the current time; the same holds for ToInfo
                // below.
                DateFrom.UsedDate = value.FromInfo?.SelectedDate ?? DateTime.Now;
                DateTo.SetTime(value.ToInfo);
                DateTo.UsedDate = value.ToInfo?.SelectedDate ?? DateTime.Now;
                SetFileSize(value.FileSize);
                // A null file type or search path leaves that selector unchanged.
                if (value.FileType != null)
                    FileTypeSelector.SetPath(value.FileType, x => (x.UserData as FileTypeInfo).FileTypePath);
                if (value.SearchPath != null)
                    LocationSelector.SetPath(value.SearchPath, x => (x.UserData as FolderNodeInfo).FolderName);
                SetSortCriteria(value.SortCriteria);
            }
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Loads the stored settings, replaces only the filter part, and saves, so the other stored
        /// settings keep their loaded values.
        /// </summary>
        private void AnySelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // save settings here
            var settings = Settings.Load();

            settings.SearchFilterSettings = SearchSettings;
            
            settings.Save();



            // Runs after saving; each date control receives the time of the other one.
            if (sender == DateTo)
            {
                DateFrom.SetOtherTime(DateTo.GetTime());
            }
            else if (sender == DateFrom)
            {
                DateTo.SetOtherTime(DateFrom.GetTime());
            }
            // Raised last, after the settings are saved and the date controls updated.
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The constructor adds each criteria once, so at most one item matches; with no match the
        /// selection is left as it is.
        /// </summary>
        private void SetSortCriteria(SortCriteria criteria)
        {
            foreach(SortComboBoxItem item in SortCriteriaBox.Items)
            {
                if (item.SortCriteria == criteria)
                {
                    SortCriteriaBox.SetSelection(item);
                }
            }
        }

        /// <summary>
        /// Works like SetSortCriteria, matching on the size value.
        /// </summary>
        private void SetFileSize(FileSize fileSize)
        {
            foreach (FileSizeComboBoxItem item in FileSizeSelector.Items)
            {
                if (item.Size == fileSize)
                {
                    FileSizeSelector.SetSelection(item);
                }
            }
        }

    }

    /// <summary>
    /// Combo item that carries a SortCriteria; DisplayText reads Content as a string (null for
    /// other content), and UserData returns the item itself and ignores writes.
    /// </summary>
    class SortComboBoxItem : ComboBoxItem, Fenvalio.Interfaces.IAdditionalInfo
    {
        public SortCriteria SortCriteria { get; set; }

        public SortComboBoxItem(string content, SortCriteria sortCriteria)
        {
            Content = content;
            SortCriteria = sortCriteria;
        }

        public string DisplayText { get => Content as string; set => Content = value; }

        public object UserData { get => this; set { } }
    }
}
