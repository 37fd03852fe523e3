using System.Windows.Controls;

namespace Fenvalio;

public partial class NotFoundPage : UserControl
{
    public NotFoundPage()
    {
        InitializeComponent();
    }

    // This is adjusted separately to summary and main, as the wording might differ quite a bit
    public void SetTexts(bool noResultsOverall, bool usingSimpleMode)
    {
        string body = "";
        if (noResultsOverall)
        {
            Title.Text = Properties.Resources.Resources_NoResultOverallTitle;
            body = Properties.Resources.Resources_NoResultOverallBody;
            // Only the overall case sets the icon row to 240; the category case leaves that row as
            // it was.
            BoxIcon.Height = new System.Windows.GridLength(240);
        }
        else
        {
            Title.Text = Properties.Resources.Resources_NoResultCategoryTitle;
            body = Properties.Resources.Resources_NoResultCategoryBody;
        }

        // Remove tip to switch to simple version in simple version
        if (usingSimpleMode)
        {
            // A space is added because the hint is appended straight after the resource body text.
            body += " " + Properties.Resources.Resources_SwitchToAdvanceMode;;
        }
        else
        {
            body += " " + Properties.Resources.Resources_SwitchToSimpleMode;
        }

        Body.Text = body;
    }
}
