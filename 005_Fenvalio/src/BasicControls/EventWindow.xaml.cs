/*
 * Opens a window with the main window's size and position, places its Marker over element c, plays
 * one of three marker flashes, then closes itself. Each flash waits 100 ms, runs the flash and, in
 * its completion callback, waits 100 ms more before Close. DelayAction sleeps on a pool thread and
 * then runs the action on the UI thread through Dispatcher.Invoke.
 */
using System;
using System.Windows;

namespace Fenvalio.BasicControls;

public partial class EventWindow : Window
{
    public EventWindow(FrameworkElement c, Window main)
    {
        this.InitializeComponent();
        // The overlay appears without taking activation from the main window.
        this.ShowActivated = false;
        this.Width = main.ActualWidth;
        this.Height = main.ActualHeight;
        this.WindowStartupLocation = WindowStartupLocation.Manual;
        this.Left = main.Left;
        this.Top = main.Top;
        Marker.Width = c.ActualWidth;
        Marker.Height = c.ActualHeight;
        // Offset of c's top-left corner in main's coordinates; used as the margin, it lines the
        // marker up with c.
        var w = c.TransformToAncestor(main).Transform(new Point(0, 0));
        Marker.Margin = new Thickness(w.X, w.Y, 0, 0);
    }

    public void FlashEndOfDocumentMarker() => DelayAction(() => Marker.FlashEndOfDocumentMarker(() => DelayAction(this.Close, 100)), 100);
    public void FlashCopyDoneMarker() => DelayAction(() => Marker.FlashCopyDoneMarker(() => DelayAction(this.Close, 100)), 100);
    public void FlashNoResultsFoundMarker() => DelayAction(() => Marker.FlashNoResultsFoundMarker(() => DelayAction(this.Close, 100)), 100);

    private void DelayAction(Action action, int msdelay)
    {
        System.Threading.Tasks.Task.Run(() =>
        {
            System.Threading.Thread.Sleep(msdelay);
            Dispatcher.Invoke(() =>
            {
                action.Invoke();
            });
        });
    }
}
