/*
 * Turns two sets of search-hit rectangles, index 0 and index 1, into scroll stops and scroll-bar
 * markers. GroupSearchResults trims each rectangle to at most one window, merges consecutive ones
 * while their union stays within three quarters of the window height, and writes the top-left
 * offset of a window centred on each group. DrawMarkerOnCanvas maps each rectangle's vertical
 * centre onto the canvas between the scroll-bar arrows and redraws only when some marker moved
 * more than half a unit, using LastMarkerPositions as the cache that InitMarkerPositions empties.
 */
using IndexCommons.Models;
using PDFiumCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Fenvalio.Helper;

/// <summary>
/// T only carries a vertical centre, so it must offer a settable VerticalPosition and a
/// parameterless constructor.
/// </summary>
public class BoundaryGrouper<T> where T : IVerticalPosition, new()
{
    public BoundaryGrouper()
    {
        // Empty caches make the first draw with any hit differ from them and so repaint.
        LastMarkerPositions = new double[2][];
        LastMarkerPositions[0] = Array.Empty<double>();
        LastMarkerPositions[1] = Array.Empty<double>();
        // Both slots start null and are filled by DrawMarkerOnCanvas before any read.
        RealPositions = new T[2][];
    }

    private T[][] RealPositions
    {
        get; set;
    }

    /// <summary>
    /// Emptying the cache forces the next DrawMarkerOnCanvas with hits to repaint; the canvas
    /// itself is left as it is.
    /// </summary>
    public void InitMarkerPositions()
    {
        LastMarkerPositions[0] = Array.Empty<double>();
        LastMarkerPositions[1] = Array.Empty<double>();
    }

    private double[][] LastMarkerPositions
    {
        get; set;
    }   

    /// <summary>
    /// Both arrays need at least two entries; each slot of groupedResultPositions is replaced by a
    /// new sorted list, so read it from the array after the call.
    /// </summary>
    public void GroupSearchResults(JSBoundingRect[][] boundaries, List<GroupResultTopLeft>[] groupedResultPositions, double windowWidth, double windowHeight)
    {
        try
        {
            for (int index = 0; index < 2; index++)
            {
                List<JSBoundingRect> resultCorners = new();
                foreach (var pos in boundaries[index])
                {
                    JSBoundingRect newPos = new();
                    // every document page is updated in steps of windowWidth and windowHeight afterwards
                    // that means markers will be hidden if they exist on the same pages directly on the left
                    // or top of the window that was searched. So we have to shift the scrolling window by 
                    // a little bit to determine if anything should be shown within the window that was searched
                    if (Math.Abs(pos.right - pos.left) > windowWidth - 0.1)
                    {
                        // Example: windowWidth 800 and xcenter 1000 give 599.9 to 1399.9.
                        newPos.left = pos.xcenter - windowWidth / 2 - 0.1;
                        newPos.right = pos.xcenter + windowWidth / 2 - 0.1;
                    }
                    else
                    {
                        newPos.left = pos.xcenter - (pos.width / 2);
                        newPos.right = pos.xcenter + (pos.width / 2);
                    }
                    if (Math.Abs(pos.top - pos.bottom) > windowHeight - 0.1)
                    {
                        newPos.top = pos.ycenter - windowHeight / 2 - 0.1;
                        newPos.bottom = pos.ycenter + windowHeight / 2 - 0.1;
                    }
                    else
                    {
                        newPos.top = pos.ycenter - (pos.height / 2);
                        newPos.bottom = pos.ycenter + (pos.height / 2);
                    }

                    resultCorners.Add(newPos);
                }

                groupedResultPositions[index].Clear();
                int idx = 0;
                List<JSBoundingRect> items = new();
                // Rectangles are grouped in input order; a group closes when adding the next one
                // would push the union's height above 75% of windowHeight, e.g. above 600 for 800.
                while (idx < resultCorners.Count)
                {
                    if (items.Any())
                    {
                        items.Add(resultCorners[idx]);
                        JSBoundingRect newBound = DetermineMaxBoundary(items);
                        if (newBound.height > windowHeight * 0.75)
                        {
                            // Before the newest rectangle was added the group held at least one
                            // item, so this union is never empty.
                            JSBoundingRect oldBound = DetermineMaxBoundary(items.SkipLast(1).ToList());
                            // The stop centres the window on the group and is clamped at 0, so a
                            // group centred at y 260 in an 800-high window gives top 0.
                            groupedResultPositions[index].Add(
                                new GroupResultTopLeft(
                                    Math.Max(0, oldBound.xcenter - windowWidth / 2),
                                    Math.Max(0, oldBound.ycenter - windowHeight / 2)));
                            items.Clear();
                            items.Add(resultCorners[idx]);
                        }
                    }
                    else
                    {
                        items.Clear();
                        items.Add(resultCorners[idx]);
                    }
                    idx++;
                }
                // Emits the last open group; no rectangles means no stops.
                if (items.Any())
                {
                    JSBoundingRect newBoundx = DetermineMaxBoundary(items);
                    groupedResultPositions[index].Add(
                        new GroupResultTopLeft(
                            Math.Max(0, newBoundx.xcenter - windowWidth / 2),
                            Math.Max(0, newBoundx.ycenter - windowHeight / 2)));
                }

                groupedResultPositions[index] = groupedResultPositions[index].OrderBy(x => x.Top).ThenBy(x => x.Left).ToList();
            }
        }
        catch
        {

        }
    }

    private bool AreSameMarkers(int index, double[] newMarkers)
    {
        // Different counts always differ; otherwise each marker may move up to 0.5 before a
        // repaint.
        if (LastMarkerPositions[index].Length != newMarkers.Length) return false;
        for (int i = 0; i < newMarkers.Length; i++) 
        {
            if (Math.Abs(newMarkers[i] - LastMarkerPositions[index][i]) > 0.5) return false;
        }
        return true;
    }

    public void DrawMarkerOnCanvas(JSBoundingRect[][] boundaries,
        Canvas positionCanvas, ScrollViewer scrollViewerTemplate, double pageHeight, double windowHeight)
    {
        // With no hits at all the canvas and cache are cleared, but only when markers are still
        // drawn.
        if (boundaries[0].Length == 0 && boundaries[1].Length == 0)
        {
            if (positionCanvas.Children.Count > 0)
            {
                positionCanvas.Children.Clear();
                LastMarkerPositions[0] = Array.Empty<double>();
                LastMarkerPositions[1] = Array.Empty<double>();
            }
            return;
        }

        // The viewer's template must be applied and contain these named parts, as both are used
        // without a null check.
        var scrollBarVert = scrollViewerTemplate.Template.FindName("PART_VerticalScrollBar", scrollViewerTemplate) as ScrollBar;
        var scrollBarHoriz = scrollViewerTemplate.Template.FindName("PART_HorizontalScrollBar", scrollViewerTemplate) as ScrollBar;
        double additionalOffset = scrollBarHoriz.IsVisible ? scrollBarHoriz.ActualHeight : 0;

        // The space above and below the track is the two arrow buttons; e.g. viewer 500, track 466
        // and no horizontal bar give 17 each.
        double arrowHeight = (scrollViewerTemplate.ActualHeight - scrollBarVert.Track.ActualHeight - additionalOffset) / 2.0;

        double[][] markerPositions = new double[2][];
        for (int idx = 0; idx < 2; idx++)
        {
            List<T> realPositions = new();
            foreach (var corner in boundaries[idx])
            {
                realPositions.Add(new() { VerticalPosition = corner.ycenter });
            }
            RealPositions[idx] = realPositions.ToArray();

            // Dividing by the larger of page and window height keeps a short page from stretching
            // markers past the track; e.g. canvas 500 and arrows 17 leave 462, so centre 1000 of a
            // 2000 page lands at 231 + 19 = 250.
            var mul = Math.Max(pageHeight, windowHeight);
            markerPositions[idx] = RealPositions[idx].Select(x => ((positionCanvas.ActualHeight - arrowHeight*2 - additionalOffset - 4) * x.VerticalPosition) / mul + arrowHeight + 2).ToArray();
        }

        if (AreSameMarkers(0, markerPositions[0]) && AreSameMarkers(1, markerPositions[1]))
        {
            return;
        }

        positionCanvas.Children.Clear();

        for (int i = 0; i < 2; i++)
        {
            foreach (var vert in markerPositions[i])
            {
                // Markers that land above the canvas top are skipped.
                if (vert >= 0)
                {
                    // Full-width 3-unit line, dark red for set 0 and dark green for set 1.
                    positionCanvas.Children.Add(new Line()
                    {
                        X1 = 0,
                        Y1 = vert,
                        X2 = positionCanvas.ActualWidth,
                        Y2 = vert,
                        StrokeThickness = 3,
                        Stroke = i == 0 ? Brushes.DarkRed : Brushes.DarkGreen
                    });
                }
            }
            LastMarkerPositions[i] = markerPositions[i];
        }
    }

    /// <summary>
    /// Union box of the rectangles; an empty list would make Min throw.
    /// </summary>
    private static JSBoundingRect DetermineMaxBoundary(List<JSBoundingRect> items)
    {
        JSBoundingRect newBound = new()
        {
            left = items.Min(x => x.left),
            right = items.Max(x => x.right),
            top = items.Min(x => x.top),
            bottom = items.Max(x => x.bottom)
        };

        return newBound;
    }
}

/// <summary>
/// Scroll offset of one group's window, never negative when built by GroupSearchResults.
/// </summary>
public class GroupResultTopLeft
{
    public double Left
    {
        get; set;
    }
    public double Top
    {
        get; set;
    }
    public GroupResultTopLeft(double left, double top)
    {
        this.Left = left;
        this.Top = top;
    }
}
