using System;

namespace IndexCommons.Lucene
{
    /// <summary>
    /// Repräsentiert einen Eintrag im Parser-Stream
    /// </summary>
    public class Token
    {
        public TokenType Type { get; set; }  // Typ des Tokens
        public string Value { get; set; }    // Inhalt als String (bei Begriffen)
        /// <summary>
        /// Index of the token in the input string, used for error positions.
        /// </summary>
        public int Position { get; set; }       // Position des Tokens im Eingabestring
        public Token(TokenType type, string value, int position)
        {
            Type = type;
            Value = value;
            Position = position;
        }
        public override string ToString()
        {
            return string.Format("{0}: '{1}' at {2}", Type, Value, Position);
        }
    }
}
