/*
 * Rectangle given by its four edges. The centers are the edge midpoints, and width and height are
 * absolute differences, so left 10 and right 4 still give width 6 and xcenter 7. Clone copies the
 * four edges.
 */
using System;

namespace IndexCommons.Models
{
    public class JSBoundingRect
    {
        public double left { get; set; }
        public double right { get; set; }
        public double top { get; set; }
        public double bottom { get; set; }
        public double ycenter { get { return (top + bottom) / 2.0; } }
        public double xcenter { get { return (right + left) / 2.0; } }
        public double width { get { return Math.Abs(right - left); } }
        public double height { get { return Math.Abs(bottom - top); } }
        public JSBoundingRect Clone() { return new JSBoundingRect() { left = left, top = top, right = right, bottom = bottom }; }
    }
}
