/*
 * Routed event data carrying a collapse state before and after a toggle.
 */
using System.Windows;

namespace Fenvalio.BasicControls
{
    public class CollapseInfoEventArgs : RoutedEventArgs
    {

        public CollapseState OldState { get; set; }
        public CollapseState NewState { get; set; }

    }
}
