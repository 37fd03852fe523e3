/*
 * Button with an IconColor brush that raises ColorChanged when it changes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Fenvalio.BasicControls;

public class IconButton : Button
{

    public event RoutedEventHandler ColorChanged;

    public Brush IconColor
    {
        get => (Brush)GetValue(IconColorProperty);
        set
        {
            SetValue(IconColorProperty, value);
            // A CLR set that changes the value raises the event here and again in OnAA; an
            // unchanged value raises it once.
            if (ColorChanged != null) ColorChanged(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Defaults to black; OnAA also fires for binding and style changes, which bypass the CLR
    /// setter.
    /// </summary>
    public static readonly DependencyProperty IconColorProperty =
        DependencyProperty.Register("IconColor", typeof(Brush), typeof(IconButton), new PropertyMetadata(Brushes.Black, OnAA));

    public static void OnAA(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is IconButton button && button.ColorChanged != null) button.ColorChanged(button, new RoutedEventArgs());
    }
}
