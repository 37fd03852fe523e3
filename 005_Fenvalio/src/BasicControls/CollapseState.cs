/*
 * Two states, Collapsed or Expanded; Collapsed is the default value zero.
 */
namespace Fenvalio.BasicControls
{
    public enum CollapseState
    {
        Collapsed,
        Expanded
    }
}
