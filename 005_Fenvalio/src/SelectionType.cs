namespace Fenvalio
{
    /// <summary>
    /// How FileTypeTree's nodes are picked: one check box each, or a positive and a negative mark
    /// (include / exclude) each.
    /// </summary>
    public enum SelectionType
    {
        Checkbox,
        PositiveNegative
    }
}
