namespace Fenvalio.Helper
{
    /// <summary>
    /// A hit's vertical offset in its document, as BoundaryGrouper groups and marks them.
    /// </summary>
    public interface IVerticalPosition
    {
        double VerticalPosition { get; set; }
    }
}
