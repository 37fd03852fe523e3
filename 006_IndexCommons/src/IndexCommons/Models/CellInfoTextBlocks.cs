/*
 * Pairs an array of text blocks with a cell position string.
 */
namespace IndexCommons.Models
{
    public class CellInfoTextBlocks
    {
        public TextBlock[] TextSplit { get; set; }

        public string CellPos { get; set; }
    }
}
