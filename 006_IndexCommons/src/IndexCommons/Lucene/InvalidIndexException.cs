using System;

namespace IndexCommons.Lucene
{
	/// <summary>
	/// An exception which is thrown if an index is invalid to query (e.g. if a query failed because of an invalid index)
	/// </summary>
	public class InvalidIndexException : Exception
	{
		/// <summary>
		/// Wraps the underlying failure as the inner exception so callers can catch one type for
		/// any index problem.
		/// </summary>
		public InvalidIndexException(Exception ex) : base("Index is invalid", ex) {	}
	}
}
