/*
 * Pairs a Process with a token string kept alongside it.
 */
using System.Diagnostics;

namespace Launcher.Internal.Model.Types;

public class SimProcess
{
    public Process Process;
    public string Token;

    public SimProcess(Process process, string token)
    {
        this.Process = process;
        this.Token = token;
    }
}
