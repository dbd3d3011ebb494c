/*
 * Abstract base for the launcher's exceptions that adds a string Code beside the message. The
 * message overloads chain into the full constructor with string.Empty as the code, while the
 * parameterless constructor leaves Code null.
 */
using System;

namespace Launcher.Internal.Exception;

public abstract class HeadException : System.ApplicationException
{
    public string Code { get; }

    protected HeadException()
    {
    }

    protected HeadException(string code)
    {
        Code = code;
    }

    protected HeadException(string message, params object[] args)
        : this(null, string.Empty, message, args)
    {
    }

    protected HeadException(System.Exception innerException, string message, params object[] args)
        : this(innerException, string.Empty, message, args)
    {
    }

    /// <summary>
    /// string.Format runs even when args is empty, so literal braces in message must be written as
    /// {{ and }}.
    /// </summary>
    protected HeadException(System.Exception innerException, string code, string message, params object[] args)
        : base(string.Format(message, args), innerException)
    {
        Code = code;
    }
}
