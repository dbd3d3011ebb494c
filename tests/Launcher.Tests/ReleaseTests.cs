/*
 * Checks how ProgramController reads launcher releases, simulator releases and background images
 * from the in-process ApiServer. It also checks how remote releases are merged with the installed
 * versions kept in settings. Results land in static members of ProgramController, which the tests
 * read after each call.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Launcher.External;
using Launcher.Internal.Model.Program;
using Launcher.Internal.Model.Types;
using Launcher.Properties;
using Newtonsoft.Json;
using Xunit;

namespace Launcher.Tests
{
    [Collection("Server")]
    public class ReleaseTests
    {
        private readonly ServerFixture server;

        public ReleaseTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void LauncherReleaseReadsVersionMirrorsAndChangeLogs()
        {
            new ProgramController().GetLauncherRelease();
            Assert.Equal("1.0.0", ProgramController.LauncherRelease.Version);
            // The server builds mirror URLs from its own prefix, which is why the URL is compared
            // with the fixture's prefix.
            Assert.Equal(this.server.Prefix + "files/launcher-setup.exe", ProgramController.LauncherRelease.Mirrors.Single().Url);
            Assert.Equal(new Version(0, 9, 0), ProgramController.LauncherRelease.ChangeLogs[1].Version);
            Assert.Equal(new[] { "Release manager", "Private sessions" }, ProgramController.LauncherRelease.ChangeLogs[0].Notes);
        }

        [Fact]
        public void InstalledVersionGetsItsReleaseAndOtherReleasesAreAdded()
        {
            // This executable exists on disk, while the second entry points at a path that is
            // never created.
            var executable = Path.Combine(ServerFixture.NewFolder(), "TrainDriver2.exe");
            File.WriteAllText(executable, string.Empty);
            Settings.Default.InstalledVersions = JsonConvert.SerializeObject(new[]
            {
                new Simulator("2026.1", true, executable, "2026.1.3"),
                new Simulator("2025.9", false, executable + ".removed", null)
            });
            var controller = new ProgramController();
            controller.GetSimulatorInstalledVersions();
            controller.GetSimulatorRemoteVersions();

            // The 2026.1 entry from settings is expected to get its release from the server and
            // 2026.2 to be added; the 2025.9 entry, which has no executable, is expected to be
            // absent.
            Assert.Equal(new[] { "2026.1", "2026.2" }, ProgramController.Simulators.Select(simulator => simulator.Version));
            var installed = ProgramController.Simulators[0];
            Assert.True(installed.IsDefault);
            Assert.Equal(executable, installed.Path);
            Assert.Equal("2026.1.3", installed.Patch);
            Assert.Equal("2026-11-20", installed.Release.Date);
            Assert.Equal(new[] { 0.7f, 0.3f }, installed.Release.Mirrors.Select(mirror => mirror.BalanceValue));
            Assert.Equal("1.1.0", ProgramController.Simulators[1].Release.MinimalLauncherVersion);
        }

        [Fact]
        public async Task BackgroundImagesLandInTheImagesFolderAndMatchingOnesAreKept()
        {
            // The image is deleted first so that the call below has to download it again.
            var image = Path.Combine(ProgramController.ImagesDirectory(), "background0.jpg");
            if (File.Exists(image)) File.Delete(image);
            var controller = new ProgramController();
            controller.GetBackgroundImages();

            Assert.Equal("Morning at the station", ProgramController.SelectedImage.Title);
            // Returns null while the file is missing or still locked by the background download,
            // since both cases raise IOException.
            string Hash()
            {
                try
                {
                    return Md5Utils.GetMd5HashFromFile(image);
                }
                catch (IOException)
                {
                    return null;
                }
            }
            // The download runs in the background, so the test polls up to 100 times at 100 ms,
            // about ten seconds, until the file's MD5 matches the hash the server sent.
            for (var wait = 0; wait < 100 && Hash() != ProgramController.SelectedImage.CrcHash; wait++)
                await Task.Delay(100);
            Assert.Equal(ProgramController.SelectedImage.CrcHash, Hash());

            // A second call with a matching file on disk has to keep a single image and leave the
            // file unwritten; the 500 ms pause gives any background write time to happen.
            var written = File.GetLastWriteTimeUtc(image);
            controller.GetBackgroundImages();
            await Task.Delay(500);
            Assert.Single(ProgramController.ImageList);
            Assert.Equal(written, File.GetLastWriteTimeUtc(image));
        }
    }
}
