using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using Fenvalio.Properties;
using System.Windows.Media.Animation;

namespace Fenvalio
{
    /// <summary>
    /// Interaction logic for Pagination.xaml
    /// </summary>
    public partial class Pagination : UserControl
    {
        private int Results = 1;
        private int PageSize = 10;
        private int CurrentPageInternal = 1;
        private double CurrentWidth = 0;

        private double DotBoxMargin = 10;
        private double PaddingInProportionToFontSize = 2.5d;

        public Pagination()
        {
            InitializeComponent();

            Results = 1;
            CurrentPage = 1;

            LayoutUpdated += Pagination_LayoutUpdated;

            // Starts with no results, so no page numbers are shown until the owner calls
            // Initialize.
            Initialize(0, 10);
        }

        private void Pagination_LayoutUpdated(object? sender, EventArgs e)
        {
            //The clientsize sometimes turns out to be smaller to properly larger due to a delay in the executeon of the bindings
            if (GridPagination.ActualWidth != CurrentWidth)
            {
                CurrentWidth = GridPagination.ActualWidth;
                UpdatePageNumbers();
            }
        }

        public delegate void PagingEventHandler(object sender, PagingEventArgs e);

        public event PagingEventHandler PageNumberChanged;

        /// <summary>
        /// Shows the first and last result on the page and the total. Example: page 3, size 10, 25
        /// results gives 21, 25 and 25; the end is capped at Results.
        /// </summary>
        private string GetResultInfoString(int currentPage) => string.Format(Properties.Resources.Resources_ResultInfoText, 
                        ((currentPage - 1) * PageSize) + 1, currentPage * PageSize > Results ? Results : currentPage * PageSize, Results);
        /// <summary>
        /// Every set raises PageNumberChanged, even when the value is unchanged, so subscribers
        /// must tolerate repeated notifications.
        /// </summary>
        private int CurrentPage
        {
            get
            {
                return CurrentPageInternal;
            }
            set
            {
                CurrentPageInternal = value;

                //Inform subscribers that the current pageNumber changed
                if (PageNumberChanged != null)
                {
                    PageNumberChanged.Invoke(this, new PagingEventArgs(CurrentPage));
                }
            }
        }
        private int NumberOfPages
        {
            get
            {
                // Rounds up, so 21 results at 10 per page give 3 pages; 0 results give 0 pages.
                return (Results + PageSize - 1) / PageSize;
            }
        }

        /// <summary>
        /// A FontSize of 12 gives a scale of 1.5; the scale grows in proportion to the font size.
        /// </summary>
        private double IconScale { get => 1.5 * FontSize / 12; }

        /// <summary>
        /// Determine which pages to display, based on number of results and page size.
        /// </summary>
        /// <param name="currentPage">Page being displayed</param>
        /// <param name="maxPages">Maximum number of pages</param>
        /// <param name="radius">Minimum number of pages on each side, 0 is not included in the count</param>
        /// <returns>An array of integers representing the pages to display</returns>
        private int[] CreatePageNumbers(int currentPage, int maxPages, double radius)
        {
            List<int> pages = new();
            if (maxPages >= 1) pages.Add(1);
            // The last page is added up front so it is always shown, however far the current page
            // is from it.
            if (maxPages >= 1) pages.Add(maxPages);
            // Example: radius 3 gives increase 2 and decrease 1; the leading run then covers pages
            // 1 to 3.
            double increase = radius * 2 / 3; // if more display space make the list bigger
            double decrease = radius / 3; // if less display space make the list smaller

            // Prepend numbers
            for (int i = 1; i <= 1 + increase; i++)
            {
                if (i <= maxPages) pages.Add(i);
            }

            // Append numbers
            for (int i = (int)(currentPage - radius); i <= (int)(currentPage + radius + 0.5); i++)
            {
                if (i >= 1 && i <= maxPages) pages.Add(i);
            }

            // Make distinct, sorted array
            return pages.Distinct().OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Always jumps back to page 1 and raises PageNumberChanged before the buttons are rebuilt.
        /// </summary>
        public void Initialize(int results, int pageSize)
        {
            Results = results;
            PageSize = pageSize;

            CurrentPage = 1;

            UpdatePageNumbers();
        }

        public void UpdatePageNumbers()
        {
            //Load FontProperties
            var typeFaceForNumbers = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var typeFaceForText = new Typeface(ResultInfo.FontFamily, ResultInfo.FontStyle, ResultInfo.FontWeight, ResultInfo.FontStretch);

            //Measure the needed space for the string with the results info
            string resultInfoTextContent = GetResultInfoString(NumberOfPages);

            //Search it's size using it's own font
            Size textsize = MeasureString(this, typeFaceForText, resultInfoTextContent);

            //Update its width
            if (LayoutGrid.ColumnDefinitions.Count > 0) LayoutGrid.ColumnDefinitions[0].Width = new GridLength(textsize.Width + (2 * FontSize), GridUnitType.Pixel);

            //Get the current width to know how much space is availible inside the grid
            double actualWidth = GridPagination.ActualWidth;

            //Start with Radius 1, this is underestimating the effective amount of dots in the 
            //current display, because there are currently four dots included
            double radius = 1;
            int[] pagesToDisplay = CreatePageNumbers(CurrentPage, NumberOfPages, radius);
            int[] lastTestedPagesToDisplay = pagesToDisplay;

            //Grow the radius step by step as long as the resulting page numbers still fit
            //into the available width.
            while (CalcWidth(lastTestedPagesToDisplay) < actualWidth)
            {
                pagesToDisplay = lastTestedPagesToDisplay;
                // Stops once every page is listed, because a larger radius cannot add more pages
                // and the loop would never end.
                if (lastTestedPagesToDisplay.Length >= NumberOfPages) break;

                radius += 0.5;
                lastTestedPagesToDisplay = CreatePageNumbers(CurrentPage, NumberOfPages, radius);
            }

            PaginationStackPanel.Children.Clear();
            // Starting at 0 means no dots go before page 1, while any other first page would get
            // dots.
            int lastPageInList = 0;

            double buttonBoxSize = PaddingInProportionToFontSize * FontSize;
            double padding = buttonBoxSize / 4;
            double boxWidth;

            foreach (int p in pagesToDisplay)
            {
                //Insert dots whenever pages between the previous and this page number are skipped
                if (lastPageInList + 1 != p)
                {
                    TextBlock dots = new TextBlock()
                    {
                        Text = "...",
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Margin = new Thickness(DotBoxMargin, 0, DotBoxMargin, 0)
                    };
                    PaginationStackPanel.Children.Add(dots);

                }

                //Measure the current size to adjust the buttons to the font size and page size
                Size textSize = MeasureString(this, typeFaceForNumbers, p.ToString());

                //The minimum width of the button box is supposed to be: textWidth plus 2 times the 
                //padding factor/size(width). This width is calculated and then compared with the standard 
                //size of the buttons: FontSize * 2.5(current value for the padding fraction to font size).
                //So, when the calculation of the box size with plus text size and padding is smaller than 
                //the other alternative we choose the standard box size, otherwise the calculated box size
                //defaults with text(width systematic). This out-of-the-box-calculated box size is assigned
                //to the boxWidth variable.
                boxWidth = Math.Max(textSize.Width + 2 * padding, buttonBoxSize);

                UIElement updatedButton;
                if (p == CurrentPage)
                {
                    //If the current button ise the same page as the pagination content the highlighted 
                    //number in the row gets formated like a label.
                    Label btn = new();
                    btn.Width = boxWidth;
                    btn.Height = buttonBoxSize;
                    btn.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    btn.Margin = new Thickness(0);
                    btn.BorderThickness = new Thickness(0);
                    btn.Background = new SolidColorBrush(Color.FromArgb(0x66, 0x00, 0x78, 0xD7));
                    btn.Content = p.ToString();
                    btn.FontWeight = FontWeights.Bold;
                    btn.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    btn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    updatedButton = btn;
                }
                else
                {
                    //Reuse the style of the navigation buttons for the page number buttons
                    Style numberButton = PreviousPage.Style;
                    Button btn = new();
                    btn.Width = boxWidth;
                    btn.Height = buttonBoxSize;
                    btn.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    btn.Style = numberButton;
                    btn.Content = p.ToString();
                    updatedButton = btn;

                    //If current button is not current page, add clicktrigger, so its clickable
                    (updatedButton as Button).Click += Button_Click;
                }

                PaginationStackPanel.Children.Add(updatedButton);

                lastPageInList = p;
            }

            //Update the size of the icon buttons to the size of the font
            PreviousPage.Width = buttonBoxSize;
            PreviousPage.Height = buttonBoxSize;
            NextPage.Width = buttonBoxSize;
            NextPage.Height = buttonBoxSize;

            //Update Result Info using the newly loaded result info text content
            ResultInfo.Text = GetResultInfoString(CurrentPage);

            //Disable navigations buttons when no further pages are available
            PreviousPage.IsEnabled = CurrentPage > 1;
            NextPage.IsEnabled = CurrentPage < NumberOfPages;

            //Finish by scaling the arrow icons depending on the font size, keeping them centered.
            double centerX, centerY;

            // centerY uses Width as well; this works only while the icon canvas is square (16 x
            // 16).
            centerX = PreviousIcon.Width / 2;
            centerY = PreviousIcon.Width / 2;
            // Moves the icon by the amount the scale pushes it. Example: IconScale 1.5, centre 8
            // gives an offset of -4, which keeps the centre at 8.
            TranslateTransformPrevious.X = centerX - IconScale * centerX;
            TranslateTransformPrevious.Y = centerY - IconScale * centerY;
            ScaleTransformPrevious.ScaleX = IconScale;
            ScaleTransformPrevious.ScaleY = IconScale;

            TranslateTransformNext.X = centerX - IconScale * centerX;
            TranslateTransformNext.Y = centerY - IconScale * centerY;
            ScaleTransformNext.ScaleX = IconScale;
            ScaleTransformNext.ScaleY = IconScale;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //Determine button that was clicked and retrieve target page
            Button btn = sender as Button;
            // Relies on Content being the string set in UpdatePageNumbers; any other content would
            // make Parse throw.
            int pageNr = int.Parse(btn.Content as string);
            
            //Update CurrentPageInternal variable and inform all subscribers of the new current page value
            CurrentPage = pageNr;

            //Update display of pagination elements, to reflect the new current page
            UpdatePageNumbers();
        }

        /// <summary>
        /// Must mirror the layout built in UpdatePageNumbers; the extra 2 per button and 2 per page
        /// are margins added on top, so the estimate stays on the safe side.
        /// </summary>
        private double CalcWidth(int[] pageNumbers)
        {
            //Load typeface for measuring
            var typeFaceForNumbers = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            //Calculate the essentials
            double buttonBoxSize = FontSize * PaddingInProportionToFontSize;
            double padding = buttonBoxSize / 4;
            // Starting from the first entry means no dots are counted before it, while
            // UpdatePageNumbers uses 0. This matches it only because the list always starts at
            // page 1.
            int lastPageInList = pageNumbers.FirstOrDefault();
            int numberOfDots = 0;
            double resultantWidth = 0;

            //Width of the dots placed between non-consecutive page numbers
            double widthOfPossibleDots = MeasureString(this, typeFaceForNumbers, "...").Width;

            foreach (int p in pageNumbers)
            {
                //Basically just calculate the width of all buttons and dots and count the dots
                double currentWidth = MeasureString(this, typeFaceForNumbers, p.ToString()).Width;

                //The width of the button is at least BoxSize (when padding and width content plus padding is smaller than that)
                //Otherwise we use its innert box width (content-size + padding) in the resulting width value
                resultantWidth += Math.Max(currentWidth + (2 * padding) + 2, buttonBoxSize);

                //Count dots, as mentioned. This assumes there is one dot, when the next page from
                //the active one is numerically two or more indexes away.
                if (lastPageInList + 1 != p)
                {
                    numberOfDots++;
                }

                lastPageInList = p;
            }

            //Return the total resulting width, by adding the values from above plus an additional correcting offset
            return resultantWidth + (2 * pageNumbers.Length) + (numberOfDots * (widthOfPossibleDots + (2 * DotBoxMargin)));
        }
        private Size MeasureString(Control wpfControl, Typeface typeface, string candidate)
        {
            //Create the formateded text and calculate its size
            FormattedText ft = new FormattedText(candidate, System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Windows.FlowDirection.LeftToRight, typeface,
                                                    wpfControl.FontSize, System.Windows.Media.Brushes.Black, new NumberSubstitution(), 1);

            return new Size(ft.Width, ft.Height);
        }

        private void NextPageClicked(object sender, RoutedEventArgs e)
        {
            //Only increase number of pages if that pagenumber actually exists
            if (CurrentPage < NumberOfPages)
            {
                CurrentPage += 1;
                UpdatePageNumbers();
            }
        }

        private void PreviousPageClicked(object sender, RoutedEventArgs e)
        {
            //Only decrease number of pages if that pagenumber actually exists
            if (CurrentPage > 1)
            {
                CurrentPage -= 1;
                UpdatePageNumbers();
            }
        }
    }


    public class PagingEventArgs : EventArgs
    {
        public int CurrentPageNumber { get; private set; }
        public PagingEventArgs(int pageNumber)
        {
            CurrentPageNumber = pageNumber;
        }
    }
}
