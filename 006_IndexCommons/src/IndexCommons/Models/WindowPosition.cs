/*
 * Holds a window's position, size and maximized flag as plain values.
 */
namespace IndexCommons.Models;

public class WindowPosition
{
    public double Left { get; set; }
    public double Top { get; set; }
    public double Height { get; set; }
    public double Width { get; set; }
    public bool Maximized { get; set; }
}
