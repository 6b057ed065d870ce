/*
 * Query error whose message is built from a format string with string.Format.
 */
using System;

public class InvalidQueryException : Exception
{
    public InvalidQueryException(string format, params object[] parameters)
        : base(string.Format(format, parameters))
    {
    }
}
