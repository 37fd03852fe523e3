namespace IndexCommons.Utils;

/// <summary>
/// Kind of an AICache entry, part of its file name; Summarize and Summary are one value.
/// </summary>
public enum AIType { Chat, Summarize, Summary = Summarize }
