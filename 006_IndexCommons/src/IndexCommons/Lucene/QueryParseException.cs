using System;

namespace IndexCommons.Lucene
{
	/// <summary>
	/// An exception which is thrown if a query cannot be parsed because it contains invalid syntax
	/// </summary>
	public class QueryParseException : Exception
	{
		/// <summary>
		/// Position within the query text where the error occurred (0-based)
		/// </summary>
		public int Position { get; private set; }

		/// <summary>
		/// Platform-independent error code for the error
		/// </summary>
		public QueryParseErrorCode ErrorCode { get; private set; }

		/// <summary>
		/// Position is 0-based within the text that was parsed, so a caller can point at the
		/// offending character.
		/// </summary>
		public QueryParseException(string message, int position, QueryParseErrorCode errorCode) : base(message)
		{
			this.Position = position;
			this.ErrorCode = errorCode;
		}
	}
}
