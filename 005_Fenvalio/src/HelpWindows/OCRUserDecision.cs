namespace Fenvalio.HelpWindows
{
    /// <summary>
    /// The answer given in OCRInfoWindow: run OCR now, ask again later, or never.
    /// </summary>
    public enum OCRUserDecision
    {
        Accept,
        NotNow,
        Cancel
    }
}
