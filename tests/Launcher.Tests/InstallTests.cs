/*
 * Runs the launcher's install path against the in-process ApiServer: fetch a release, pick a
 * mirror, download, check the CRC, extract, then fetch missing data files. Further tests cover the
 * edge cases of mirror choice, failed downloads, hash checks and file paths. Every test works in a
 * fresh temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Launcher.Internal.Model.Program;
using Launcher.Internal.Model.Types;
using Xunit;

namespace Launcher.Tests
{
    [Collection("Server")]
    public class InstallTests
    {
        private readonly ServerFixture server;

        public InstallTests(ServerFixture server)
        {
            this.server = server;
        }

        private static Simulator RemoteRelease(string version)
        {
            // Simulators is static, so it is cleared first; releases left over from an earlier
            // call would otherwise make Single, which throws on zero or several matches, fail.
            ProgramController.Simulators.Clear();
            new ProgramController().GetSimulatorRemoteVersions();
            return ProgramController.Simulators.Single(simulator => simulator.Version == version);
        }

        [Fact]
        public async Task ReleaseIsDownloadedCheckedExtractedAndCompleted()
        {
            var simulator = RemoteRelease("2026.1");
            Assert.True(simulator.Release.ValidLauncherVersion());
            var folder = Path.Combine(ServerFixture.NewFolder(), simulator.Version);
            Directory.CreateDirectory(folder);

            var mirror = DownloadController.GetMirrorAddress(simulator.Release.Mirrors);
            // The download is only attempted once the archive is known to fit in the free space of
            // the target folder.
            Assert.True(DownloadController.GetSizeOfFileToDownload(mirror.Url) < DownloadController.GetAvailableDiskSize(folder));
            var archive = Path.Combine(folder, "2026.1.zip");
            var progress = new List<int>();
            await DownloadController.DownloadFileAsync(mirror.Url, archive, info => progress.Add(info.Percentage), delegate { });
            Assert.Equal(100, progress.Last());
            // The expected hash is the CRC-32 the server computed over the archive it built, which
            // ties the downloaded bytes to the release data.
            Assert.True(DownloadController.CheckFileHash(simulator.Release.CrcHash, archive));

            // Extraction signals its end through a callback; the completion source turns that into
            // a task the test can await.
            var extracted = new TaskCompletionSource<bool>();
            DownloadController.ArchiveDecompression(archive, folder, delegate { }, () => extracted.SetResult(true));
            await extracted.Task;
            simulator.Path = Path.Combine(folder, ProgramController.SimulatorExeName);
            Assert.True(simulator.Exist());

            // The user files folder outlives the test run, so the readme is removed first; finding
            // it at the end then proves this run wrote it.
            var gamepackFile = Path.Combine(ProgramController.SimulatorUserFiles(), "gamepack", "readme.txt");
            if (File.Exists(gamepackFile)) File.Delete(gamepackFile);
            foreach (var fileType in simulator.Release.Files.Select(file => file.Type).Distinct())
                await DownloadController.CheckFilesIntegration(simulator, fileType);
            Assert.Equal("speed_limit=120\nsignals=pl\n", File.ReadAllText(Path.Combine(folder, "data", "config.txt")));
            Assert.True(File.Exists(gamepackFile));
        }

        [Fact]
        public void MirrorIsChosenByBalanceAndUnreachableOnesAreDropped()
        {
            var archive = this.server.Prefix + "files/2026.1.zip";
            var chosen = new Mirror("Chosen", archive, 1f);
            // Between two reachable mirrors, the one with balance 1 is expected to win over the
            // one with balance 0.
            Assert.Same(chosen, DownloadController.GetMirrorAddress(new List<Mirror> { new Mirror("Idle", archive, 0f), chosen }));

            var mirrors = new List<Mirror> { new Mirror("Down", ServerFixture.Unreachable, 1f), chosen };
            Assert.Same(chosen, DownloadController.GetMirrorAddress(mirrors));
            // The unreachable mirror has to be removed from the list that was passed in, not just
            // skipped.
            Assert.Equal(new[] { chosen }, mirrors);
            var idle = new Mirror("Idle", archive, 0f);
            Assert.Same(idle, DownloadController.GetMirrorAddress(new List<Mirror> { new Mirror("Down", ServerFixture.Unreachable, 1f), idle }));

            // Assert.Throws matches the exact type, so the call has to throw Exception itself, not
            // a subclass, when no mirror answers.
            Assert.Throws<Exception>(() => DownloadController.GetMirrorAddress(new List<Mirror> { new Mirror("Down", ServerFixture.Unreachable, 1f) }));
        }

        [Fact]
        public async Task FailedDownloadThrowsAndLeavesNoFile()
        {
            var file = Path.Combine(ServerFixture.NewFolder(), "missing.zip");
            // The server answers 404 for a file it does not have; the download then has to throw
            // and leave nothing at the target path.
            await Assert.ThrowsAsync<Exception>(() => DownloadController.DownloadFileAsync(this.server.Prefix + "files/missing.zip", file, delegate { }, delegate { }));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void FileHashIsCrc32AndFailsForAChangedFile()
        {
            var file = Path.Combine(ServerFixture.NewFolder(), "archive.7z");
            File.WriteAllText(file, "123456789");
            // CBF43926 is the standard CRC-32 check value of the text 123456789, so a match shows
            // the hash is plain CRC-32; appending one byte has to change it.
            Assert.True(DownloadController.CheckFileHash("CBF43926", file));
            File.AppendAllText(file, "0");
            Assert.False(DownloadController.CheckFileHash("CBF43926", file));
        }

        [Fact]
        public async Task FilesIntegrationFetchesMissingAndChangedFilesOnlyInsideTheFolder()
        {
            var simulator = RemoteRelease("2026.2");
            simulator.Path = Path.Combine(ServerFixture.NewFolder(), ProgramController.SimulatorExeName);
            var config = Path.Combine(Path.GetDirectoryName(simulator.Path), "data", "config.txt");

            // In an empty folder the config is missing, so the first check fetches it and reports
            // its path, and the second check finds nothing to fetch.
            Assert.Equal(new[] { config }, (await DownloadController.CheckFilesIntegration(simulator, "main")).Values);
            Assert.Empty(await DownloadController.CheckFilesIntegration(simulator, "main"));
            // The changed file no longer matches the server's hash, so it is fetched again and
            // gets its 2026.2 content back.
            File.WriteAllText(config, "changed");
            Assert.Single(await DownloadController.CheckFilesIntegration(simulator, "main"));
            Assert.Equal("speed_limit=160\nsignals=pl\n", File.ReadAllText(config));

            // An entry whose path climbs out of the simulator folder has to make the check throw
            // instead of writing outside that folder.
            simulator.Release.Files.Add(new Internal.Model.Types.FileInfo("../outside.txt", string.Empty, "main"));
            await Assert.ThrowsAsync<Exception>(() => DownloadController.CheckFilesIntegration(simulator, "main"));
        }
    }
}
