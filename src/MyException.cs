/*
 * The site's own exception: carries a message that is already translated for the visitor, and
 * optionally the exception that caused it.
 */
using System;

public class MyException : Exception
{
    public MyException(string message)
        : base(message)
    {
    }

    public MyException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
