// Stands in for the unserved Torvonex.TextComparer library (TextComparer, ComparisonResult,
// ComparisonResultType); the character-level diff is handed on to DiffPlex.
using DiffPlex;
using DiffPlex.Chunkers;

namespace Torvonex.TextComparer;

/// <summary>Kind of a run; callers use both names of a pair, so each pair is one value.</summary>
public enum ComparisonResultType
{
    Matched,
    Equal = Matched,
    Replaced,
    Deleted,
    Inserted,
    Added = Inserted,
}

/// <summary>One run: Text1 is the part of the first text, Text2 of the second (empty if none).
/// All Text1 joined give the first text, all Text2 joined give the second.</summary>
public class ComparisonResult
{
    public ComparisonResultType ComparisonType { get; set; }
    public string Text1 { get; set; } = "";
    public string Text2 { get; set; } = "";
}

public class TextComparer
{
    /// <summary>Character-level comparison of a (old) with b (new), as runs in text order.</summary>
    public List<ComparisonResult> CompareTexts(string a, string b)
    {
        a ??= "";
        b ??= "";
        var diff = Differ.Instance.CreateDiffs(a, b, false, false, CharacterChunker.Instance);
        var result = new List<ComparisonResult>();
        int posA = 0, posB = 0;
        foreach (var block in diff.DiffBlocks)
        {
            // Pieces are single characters, so piece indices are string positions.
            if (block.DeleteStartA > posA)
                result.Add(new ComparisonResult { ComparisonType = ComparisonResultType.Matched,
                    Text1 = a.Substring(posA, block.DeleteStartA - posA), Text2 = b.Substring(posB, block.InsertStartB - posB) });
            var type = block.DeleteCountA > 0
                ? (block.InsertCountB > 0 ? ComparisonResultType.Replaced : ComparisonResultType.Deleted)
                : ComparisonResultType.Inserted;
            result.Add(new ComparisonResult { ComparisonType = type,
                Text1 = a.Substring(block.DeleteStartA, block.DeleteCountA), Text2 = b.Substring(block.InsertStartB, block.InsertCountB) });
            posA = block.DeleteStartA + block.DeleteCountA;
            posB = block.InsertStartB + block.InsertCountB;
        }
        if (posA < a.Length)
            result.Add(new ComparisonResult { ComparisonType = ComparisonResultType.Matched,
                Text1 = a.Substring(posA), Text2 = b.Substring(posB) });
        return result;
    }
}
