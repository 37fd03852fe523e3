using System.Windows.Controls;

namespace Fenvalio.FormatIcons
{
    /// <summary>
    /// Base of the file format icons. SearchResultFormatIcon finds its direct subclasses by
    /// reflection, each named by the upper-case extension it stands for (TXT, XLSX, ...).
    /// </summary>
    public class FormatIcon : UserControl
    {
    }
}
