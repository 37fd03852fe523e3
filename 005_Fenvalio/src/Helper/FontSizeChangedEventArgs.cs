/*
 * Carries the new font size, fixed at construction, to font-size change handlers.
 */
using System;

namespace Fenvalio.Helper
{
    public class FontSizeChangedEventArgs : EventArgs
    {
        public double NewValue { get; private set; }

        public FontSizeChangedEventArgs(double newValue)
        {
            NewValue = newValue;
        }
    }
}
