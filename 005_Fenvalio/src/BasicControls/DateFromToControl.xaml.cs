/*
 * Wraps a selector combo box that offers fixed relative date ranges plus one custom-date entry,
 * and acts as either a lower or an upper date bound depending on ModeUpTo. CreateItems rebuilds
 * the entries whenever ModeUpTo changes, and each entry's UserData holds a DateSelection with its
 * mode. GetTime reads that selection back, and ConvertTimeToDateTime turns it into a concrete date
 * counted back from the current time. SetOtherTime lets a paired control keep the two bounds in
 * order by resetting this one to its None entry when they conflict, and inner selection changes
 * are re-raised as this control's own event.
 */
using IndexCommons.Models;

using Fenvalio.Interfaces;
using Fenvalio.Properties;

using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// Interaktionslogik für DateFromToControl.xaml
    /// </summary>
    public partial class DateFromToControl : UserControl
    {
        /// <summary>
        /// Forwarded from DateFromSelector.SelectionChanged with this control as sender and the
        /// original event args unchanged.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        #region NotifiedProperties
        /// <summary>
        /// Passes straight through to the inner selector; this control keeps no copy of the value.
        /// </summary>
        public string ComboBoxLabelText
        {
            get
            {
                return DateFromSelector.ComboBoxLabelText;
            }

            set
            {
                DateFromSelector.ComboBoxLabelText = value;
            }

        }

        public double ContainerWidth
        {
            get { return DateFromSelector.ContainerWidth; }
            set { DateFromSelector.ContainerWidth = value; }
        }
        #endregion NotifiedProperties

        /// <summary>
        /// Defaults to false, so the constructor first builds the lower-bound ("Max") texts.
        /// </summary>
        private bool modeUpTo = false;

        /// <summary>
        /// ModeUpTo, true: this Element defines an upper Date, false: this Element defines a minimum
        /// </summary>
        public bool ModeUpTo
        {
            get
            {
                return modeUpTo;
            }
            set
            {
                modeUpTo = value;
                // Rebuilding replaces every entry, so the selection goes back to index 0 and any
                // custom date chosen earlier is lost.
                CreateItems();
            }
        }

        public DateFromToControl()
        {
            InitializeComponent();
            CreateItems();

            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;


            // Subscribing after CreateItems means no selection change raised while the initial
            // list is built reaches SelectionChanged.
            DateFromSelector.SelectionChanged += DateFromSelector_SelectionChanged;
        }
        public DateSelection GetTime()
        {
            // Yields null when nothing is selected or the selected entry carries no DateSelection.
            return ((DateFromSelector.CurrentSelection as IAdditionalInfo)?.UserData as DateSelection);
        }

        public static DateTime? ConvertTimeToDateTime(DateSelection ds)
        {
            if (ds == null)
            {
                return null;
            }
            // Each relative mode is counted back from DateTime.Now at call time, so the same
            // selection gives a later date on a later call; for example, Week2 gives now minus 14
            // days.
            switch (ds.DateSelectionMode)
            {
                case DateSelectionMode.Week1:
                    return DateTime.Now.AddDays(-7);
                case DateSelectionMode.Week2:
                    return DateTime.Now.AddDays(-14);
                case DateSelectionMode.Month1:
                    return DateTime.Now.AddMonths(-1);
                case DateSelectionMode.Month6:
                    return DateTime.Now.AddMonths(-6);
                case DateSelectionMode.Year1:
                    return DateTime.Now.AddYears(-1);                
                case DateSelectionMode.Custom:
                    return ds.SelectedDate;
            }
            // None has no case here, so it ends up null like a null input; callers treat that as
            // "no bound".
            return null;
        }

        /// <summary>
        /// Receives the partner control's selection and resets this control only when both sides
        /// resolve to dates that break the order.
        /// </summary>
        public void SetOtherTime(DateSelection otherDateSelection)
        {
            DateSelection current = GetTime();
            DateTime? currentDateTime=ConvertTimeToDateTime(current);
            DateTime? otherDateTime = ConvertTimeToDateTime(otherDateSelection);
            if (!currentDateTime.HasValue || !otherDateTime.HasValue)
            {
                return;
            }

            // As an upper bound this date must be later than the other; for example, upper Month1
            // against lower Week1 gives a month ago versus seven days ago, which is not in order.
            // Equal dates also count as out of order.
            var isInOrder =
                ModeUpTo
                        ? (currentDateTime.Value > otherDateTime.Value)
                        : (otherDateTime.Value > currentDateTime.Value);

            if (isInOrder)
            {
                return;
            }

            // Mode None matches the first entry, so this selects the "all" entry.
            var fromTo = new DateSelection { DateSelectionMode = DateSelectionMode.None };
            SetTime(fromTo);
        }


        /// <summary>
        /// Selects the first entry whose mode matches. A null argument compares as no match, so
        /// with null or an unmatched mode the selection stays as it is.
        /// </summary>
        public void SetTime(DateSelection dateSelection)
        {
            for (int i = 0; i < DateFromSelector.Items.Count; i++)
            {
                var currentItem = DateFromSelector.Items[i] as IAdditionalInfo;
                var currentDSInItem = currentItem?.UserData as DateSelection;
                if (currentDSInItem != null && currentDSInItem.DateSelectionMode == dateSelection?.DateSelectionMode)
                {
                    if (currentDSInItem.DateSelectionMode == DateSelectionMode.Custom)
                    {
                        // The date is pushed into the custom entry before it is selected, so the
                        // selection already carries the new date; dateSelection cannot be null
                        // here because its mode matched.
                        if (currentItem is YearSelectionComboBoxItem ycbi)
                        {
                            ycbi.SetDate(dateSelection.SelectedDate);
                        }
                    }
                    DateFromSelector.SetSelectionIndex(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns null when no entry has mode Custom or when that entry is not a
        /// YearSelectionComboBoxItem.
        /// </summary>
        private YearSelectionComboBoxItem GetCustomReference()
        {
            for (int i = 0; i < DateFromSelector.Items.Count; i++)
            {
                var currentItem = DateFromSelector.Items[i] as IAdditionalInfo;
                var currentDSInItem = currentItem?.UserData as DateSelection;
                if (currentDSInItem != null && currentDSInItem.DateSelectionMode == DateSelectionMode.Custom)
                {
                    return DateFromSelector.Items[i] as YearSelectionComboBoxItem;
                }
            }
            return null;
        }

        public DateTime UsedDate
        {
            get
            {
               // Falls back to the current time when there is no custom entry; in that case the
               // setter does nothing.
               return GetCustomReference()?.GetDate() ?? DateTime.Now;
            }
            set
            {
                GetCustomReference()?.SetDate(value);
            }
        }

        /// <summary>
        /// Holds the six fixed entry texts in list order, from the None text to the one-year text;
        /// the custom entry's text is not included.
        /// </summary>
        public string[] TextItems
        {
            get;
            private set;
        }

        private void CreateItems()
        {
            // Clearing first keeps repeated calls from adding the entries twice.
            DateFromSelector.ClearItems();
            var textItems = new List<string>();
            // Adding a first line with "None"
            string curText = ModeUpTo ? FilterBar.FilterBar_UpAll : FilterBar.FilterBar_MaxAll;
            DateFromSelector.AddItem(
                new ComboBoxItemWithInfo
                {
                    Content = curText,
                    DisplayText = curText,
                    UserData = new DateSelection { DateSelectionMode = DateSelectionMode.None },
                });
            textItems.Add(curText);

            curText = ModeUpTo ? FilterBar.FilterBar_UpLastWeek : FilterBar.FilterBar_MaxLastWeek;
            DateFromSelector.AddItem(
                new ComboBoxItemWithInfo
                {
                    Content = curText,
                    DisplayText = curText,
                    UserData = new DateSelection { DateSelectionMode = DateSelectionMode.Week1 },
                });
            textItems.Add(curText);

            curText = ModeUpTo ? FilterBar.FilterBar_UpLast2Weeks : FilterBar.FilterBar_MaxLast2Weeks;
            DateFromSelector.AddItem(
                new ComboBoxItemWithInfo
                {
                    Content = curText,
                    DisplayText = curText,
                    UserData = new DateSelection { DateSelectionMode = DateSelectionMode.Week2 },
                });
            textItems.Add(curText);

            curText = ModeUpTo ? FilterBar.FilterBar_UpLastMonth : FilterBar.FilterBar_MaxLastMonth;
            DateFromSelector.AddItem(
                new ComboBoxItemWithInfo
                {
                    Content = curText,
                    DisplayText = curText,
                    UserData = new DateSelection { DateSelectionMode = DateSelectionMode.Month1 },
                });
            textItems.Add(curText);

            curText = ModeUpTo ? FilterBar.FilterBar_UpLast6Month : FilterBar.FilterBar_MaxLast6Month;
            DateFromSelector.AddItem(
                new ComboBoxItemWithInfo
                {
                    Content = curText,
                    DisplayText = curText,
                    UserData = new DateSelection { DateSelectionMode = DateSelectionMode.Month6 },
                });
            textItems.Add(curText);

            curText = ModeUpTo ? FilterBar.FilterBar_UpLastYear : FilterBar.FilterBar_MaxLastYear;
            DateFromSelector.AddItem(
                new ComboBoxItemWithInfo
                {
                    Content = curText,
                    DisplayText = curText,
                    UserData = new DateSelection { DateSelectionMode = DateSelectionMode.Year1 },
                });
            textItems.Add(curText);


            // The custom entry is added last and takes its label format from the mode, like the
            // texts above.
            YearSelectionComboBoxItem ycbi = new YearSelectionComboBoxItem
            {
                DateFormatting = ModeUpTo ? FilterBar.FilterBar_UpCustom : FilterBar.FilterBar_MaxCustom
            };
            ycbi.Value = ycbi.MaximumValue;
            ycbi.SetDate(new DateTime(2019, 8, 1));
            DateFromSelector.AddItem(ycbi);

            // After every rebuild the None entry is selected.
            DateFromSelector.SetSelectionIndex(0);
            TextItems = textItems.ToArray();
        }

        private void DateFromSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The check skips the call when nothing has subscribed.
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }
    }
}
