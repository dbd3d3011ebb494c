/*
 * Log severity levels passed to ProgramController.Log, numbered 0 for None through 5 for
 * Exception.
 */
using Launcher.External;

namespace Launcher.Internal.Enum
{
    public enum LogType
    {
        None = 0,
        Debug,
        Information,
        Warning,
        Error,
        Exception
    }
}
