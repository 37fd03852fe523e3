/*
 * Holds a prefix character and a text string, both set by the constructor and changeable
 * afterwards.
 */
namespace IndexCommons.Lucene
{
    internal class TokenizerInfo
    {
        public char Prefix { get; set; }
        public string Text { get; set; }

        public TokenizerInfo(char prefix, string text)
        {
            Prefix = prefix;
            Text = text;
        }
    }
}
