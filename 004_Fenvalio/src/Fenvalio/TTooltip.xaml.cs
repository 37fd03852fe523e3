/*
 * Content of a tooltip that shows a title, a description and an optional shortcut at a font size,
 * all exposed as dependency properties. The control is its own data context, so its XAML binds
 * directly to them. HideShortcut keeps no value of its own and reads and writes the shortcut
 * panel's visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fenvalio;

/// <summary>
/// Interaction logic for TTooltip.xaml
/// </summary>
public partial class TTooltip : UserControl
{
    #region Parameters

    public bool HideShortcut
    {
        // Only Collapsed counts as hidden; a panel set to Hidden elsewhere would read as not
        // hidden.
        get => ShortcutPanel.Visibility == Visibility.Collapsed;
        set
        {
            if (value) { ShortcutPanel.Visibility = Visibility.Collapsed; }
            else { ShortcutPanel.Visibility = Visibility.Visible; }
        }
    }
    #endregion

    #region Dependency properties

    public static readonly DependencyProperty TooltipTitleProperty = DependencyProperty.Register("TooltipTitle", typeof(string), typeof(TTooltip), new PropertyMetadata(""));
    public string TooltipTitle
    {
        get => (string)GetValue(TooltipTitleProperty);
        set => SetValue(TooltipTitleProperty, value);
    }

    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(TTooltip), new PropertyMetadata(""));
    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }
    public static readonly DependencyProperty ShortcutProperty = DependencyProperty.Register("Shortcut", typeof(string), typeof(TTooltip), new PropertyMetadata(""));
    public string Shortcut
    {
        get => (string)GetValue(ShortcutProperty);
        set => SetValue(ShortcutProperty, value);
    }
    /// <summary>
    /// Defaults to 14, binds two-way unless a binding says otherwise, and requests a re-render on
    /// every change.
    /// </summary>
    public static readonly DependencyProperty TFontSizeProperty = DependencyProperty.Register("TFontSize", typeof(double), typeof(TTooltip), new FrameworkPropertyMetadata(14.0, OnTFontSizeChanged)
    {
        DefaultValue = 14.0,
        BindsTwoWayByDefault = true,
        Journal = true,
        AffectsRender = true
    });

    /// <summary>
    /// Writes the changed value back through the CLR property; WPF raises no further change for an
    /// equal value, so this does not recurse.
    /// </summary>
    private static void OnTFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var tt = (TTooltip)d;
        tt.TFontSize = (double)e.NewValue; 
    }
    public double TFontSize
    {
        get => (double)GetValue(TFontSizeProperty);
        set => SetValue(TFontSizeProperty, value);
    }
    #endregion
    public TTooltip()
    {
        InitializeComponent();
        DataContext = this;
        // Sets the same value as the registered default, 14.
        TFontSize = 14;
    }
}
