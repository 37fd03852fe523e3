/*
 * Arrow button that toggles a collapsed flag. Each change rotates the arrow from 270 degrees when
 * collapsed to 360 degrees when expanded, or back, over 100 ms; a click also raises
 * ExpandButtonClicked with the old and new states.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Controls;

namespace Fenvalio.BasicControls;

public partial class ExpandCollapseButton : UserControl
{
    /// <summary>
    /// Backing flag; the Collapsed setter animates from its old value before overwriting it.
    /// </summary>
    private bool collapsed { get; set; }
    public bool Collapsed
    {
        get => collapsed;
        set
        {
            SetAngle(collapsed, value);
            collapsed = value;
        }
    }

    public delegate void CollapseInfoEventHandler(object sender, CollapseInfoEventArgs e);
    public event CollapseInfoEventHandler ExpandButtonClicked;

    public ExpandCollapseButton()
    {
        this.InitializeComponent();
        // Setting the field first means the setter sees no change and applies 270 degrees
        // instantly.
        collapsed = true;
        Collapsed = true;
        ColorChanged(null, null);
        Loaded += ExpandCollapseButton_Loaded;
        
    }

    /// <summary>
    /// Reapplied once loaded, because ActualWidth and ActualHeight are 0 in the constructor, which
    /// would put the rotation centre at the corner.
    /// </summary>
    private void ExpandCollapseButton_Loaded(object sender, RoutedEventArgs e)
    {
        SetAngle(collapsed, collapsed);
    }


    private double RotationValue(bool value) => value ? 270 : 360;

    private void SetAngle(bool oldValue, bool newValue)
    {

        var startValue = RotationValue(oldValue);

        var endValue = RotationValue(newValue);

        // An unchanged state gives zero duration, so the angle jumps without animation.
        var animationTime = oldValue != newValue ? 100 : 0;

        DoubleAnimation rotationAnimation = new DoubleAnimation
            (
            startValue,
            endValue,
            new Duration(TimeSpan.FromMilliseconds(animationTime))
            );

        RotateTransform rotateTransform = new RotateTransform
        (
            startValue,
            ExpandCollapseTarget.ActualWidth / 2,
            ExpandCollapseTarget.ActualHeight / 2
        );

        ExpandCollapseTarget.RenderTransform = rotateTransform;

        rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotationAnimation);
    }

    private void ExpandCollapseClick(object sender, RoutedEventArgs e)
    {
        CollapseState oldState = Collapsed ? CollapseState.Collapsed : CollapseState.Expanded;
        Collapsed = !Collapsed;
        CollapseState newState = Collapsed ? CollapseState.Collapsed : CollapseState.Expanded;

        if (ExpandButtonClicked != null)
        {
            ExpandButtonClicked.Invoke(this, new CollapseInfoEventArgs()
            { 
                  OldState = oldState,
                  NewState = newState,
            });
        }
    }

    /// <summary>
    /// Copies the target's icon colour to DropDownIcon; the constructor calls it with null
    /// arguments for the first sync.
    /// </summary>
    private void ColorChanged(object sender, RoutedEventArgs e)
    {
        DropDownIcon.IconColor = ExpandCollapseTarget.IconColor;
    }
}
