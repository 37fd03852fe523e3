/*
 * Holds a settable vertical position value for Helper.IVerticalPosition consumers.
 */
namespace Fenvalio
{
    class PositionEntry : Helper.IVerticalPosition
    {
        public double VerticalPosition { get; set; }
    }
}
