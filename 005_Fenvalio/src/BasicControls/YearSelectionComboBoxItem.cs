using System;
using System.Globalization;
using System.Windows.Controls;
using Fenvalio.Interfaces;
using IndexCommons.Models;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Fenvalio.BasicControls
{
    /// <summary>
    /// The "custom date" entry of DateFromToControl: a slider over the months from January 1980 up
    /// to the current month. Value counts months from that start, so MaximumValue is the current
    /// month. DateFormatting is a format string whose {0} is the chosen month, e.g. "since {0:Y}";
    /// UserData is a new Custom DateSelection holding the first day of that month.
    /// </summary>
    public class YearSelectionComboBoxItem : ComboBoxItem, IAdditionalInfo
    {
        private static readonly DateTime FirstMonth = new DateTime(1980, 1, 1);
        private readonly Slider slider = new Slider { Minimum = 0, SmallChange = 1, LargeChange = 12, IsSnapToTickEnabled = true, TickFrequency = 1 };
        private readonly TextBlock label = new TextBlock();
        private string dateFormatting = "{0:Y}";

        public YearSelectionComboBoxItem()
        {
            slider.Maximum = MaximumValue;
            slider.ValueChanged += (s, e) => Update();
            var panel = new StackPanel();
            panel.Children.Add(label);
            panel.Children.Add(slider);
            Content = panel;
            Update();
        }

        public string DateFormatting
        {
            get => dateFormatting;
            set { dateFormatting = value; Update(); }
        }

        public double MaximumValue => (DateTime.Now.Year - FirstMonth.Year) * 12 + DateTime.Now.Month - 1;

        public double Value { get => slider.Value; set => slider.Value = value; }

        /// <summary>Selects the month of the given date, clamped to the slider's range; null leaves it as it is.</summary>
        public void SetDate(DateTime? date)
        {
            if (date.HasValue)
                Value = Math.Clamp((date.Value.Year - FirstMonth.Year) * 12 + date.Value.Month - 1, 0, MaximumValue);
        }

        public DateTime GetDate() => FirstMonth.AddMonths((int)Math.Round(Value));

        /// <summary>Read-only through the interface: setting it throws.</summary>
        public string DisplayText
        {
            get => string.Format(CultureInfo.CurrentCulture, DateFormatting ?? "{0:Y}", GetDate());
            set => throw new NotSupportedException();
        }

        /// <summary>A new DateSelection on each read, so an earlier read keeps its month.</summary>
        public object UserData { get => new DateSelection { DateSelectionMode = DateSelectionMode.Custom, SelectedDate = GetDate() }; set => throw new NotSupportedException(); }

        private void Update()
        {
            label.Text = DisplayText;
        }
    }
}
