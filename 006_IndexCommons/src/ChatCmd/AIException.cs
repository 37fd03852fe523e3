/*
 * Exception type that carries only a message and no inner exception.
 */
using System;

namespace ChatCmd;

public class AIException : Exception
{
	public AIException(string message) : base(message) { }
}
