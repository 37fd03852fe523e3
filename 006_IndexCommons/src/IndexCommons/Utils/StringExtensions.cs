namespace IndexCommons.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// The same hash as Hasher.Hash, so cache keys made either way match.
        /// </summary>
        public static string Hash(this string text) => Hasher.Hash(text);

        public static string RemoveAllWhitespaces(this string text) => new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
    }
}
