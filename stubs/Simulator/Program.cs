// Stand-in for the simulator TrainDriver2.exe (the game is not rebuilt): it writes the arguments
// it was started with, one a line, to arguments.txt beside itself and exits. ApiServer also serves
// it as the launcher's installer.
using System;
using System.IO;

namespace TrainDriver2
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            File.WriteAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "arguments.txt"), args);
        }
    }
}
