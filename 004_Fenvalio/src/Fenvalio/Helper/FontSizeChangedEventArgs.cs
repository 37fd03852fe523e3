/*
 * Carries the new font size to handlers of a font size change.
 */
using System;

namespace Fenvalio.Helper;

public class FontSizeChangedEventArgs : EventArgs
{

    public double NewValue { get; private set; }

    public FontSizeChangedEventArgs(double newValue)
    {
        NewValue = newValue;
    }


}
