/*
 * Starts one ApiServer on a free loopback port, points the launcher's API, download and news
 * settings at it, and stops it when disposed. xUnit builds a single instance for the Server
 * collection and runs that collection's classes one at a time, so these process-wide settings are
 * not changed under a running test.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Launcher.Properties;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The ApiServer stand-in, in-process on a free port, with the launcher's addresses pointed at it
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// An address where nothing answers
        /// </summary>
        public const string Unreachable = "http://127.0.0.1:1/";

        private readonly ApiServer.ApiServer server;

        public ServerFixture()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the HTTP
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.Prefix = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            this.server = new ApiServer.ApiServer(this.Prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            this.server.Start();
            Settings.Default.ApiAddress = this.Prefix;
            // These paths match the download and feed branches of the server's file handler.
            Settings.Default.DownloadAddress = this.Prefix + "download/";
            Settings.Default.NewsAddress = this.Prefix + "feed/";
        }

        public string Prefix { get; }

        public static string NewFolder()
        {
            // Each call gives a new folder under the temp directory, and nothing here deletes it.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "launcher-tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Run the call with the API address pointed where nothing answers
        /// </summary>
        public static T WithoutServer<T>(Func<T> call)
        {
            var apiAddress = Settings.Default.ApiAddress;
            Settings.Default.ApiAddress = Unreachable;
            try
            {
                return call();
            }
            finally
            {
                // Restored in finally, so the address comes back even when the call throws.
                Settings.Default.ApiAddress = apiAddress;
            }
        }

        public void Dispose()
        {
            // Closing the listener makes the server's accept loop fail and end.
            this.server.Dispose();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
