/*
 * Exception type that carries only a message, with no added data.
 */
using System;

public class NonFatalException : Exception
{
	public NonFatalException(string message)
		: base(message)
	{
	}
}
