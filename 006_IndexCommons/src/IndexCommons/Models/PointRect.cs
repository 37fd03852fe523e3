/*
 * Plain mutable point and rectangle types in double coordinates. The Rectangle copy constructor
 * copies all four fields into a separate instance.
 */
namespace IndexCommons.Models
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Rectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Rectangle() { }

        public Rectangle(Rectangle a)
        {
            X = a.X;
            Y = a.Y;
            Width = a.Width;
            Height = a.Height;
        }
    }
}
