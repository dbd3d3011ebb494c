/*
 * Concrete launcher exception whose constructors forward unchanged to the matching HeadException
 * constructors, so Code and message formatting follow the base rules.
 */
using System;

namespace Launcher.Internal.Exception;

public class LauncherException : HeadException
{
    public LauncherException()
    {
    }

    public LauncherException(string code) : base(code)
    {
    }

    public LauncherException(string message, params object[] args)
        : base(message, args)
    {
    }

    public LauncherException(System.Exception innerException, string message, params object[] args)
        : base(innerException, message, args)
    {
    }

    public LauncherException(System.Exception innerException, string code, string message, params object[] args)
        : base(innerException, code, message, args)
    {
    }
}
