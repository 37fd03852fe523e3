/*
 * Event data carrying the search term a dropdown row selected or deleted.
 */
using System.Windows;

namespace Fenvalio.BasicControls;

public class SearchTermEventArgs : RoutedEventArgs
{
    public string SearchTerm { get; set; }
}
