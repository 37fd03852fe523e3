namespace Fenvalio
{
    /// <summary>
    /// The answer given in the update info window.
    /// </summary>
    public enum UpdateBehaviour
    {
        UpdateNow,
        UpdateLater,
        NotThisVersion
    }
}
