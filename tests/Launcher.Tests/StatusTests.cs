/*
 * Tests against the server: station and train counts per region, the four access-token states,
 * reading the news feed, and appending to the daily log file. The class is in the xUnit "Server"
 * collection, so it never runs in parallel with the other classes there. That matters because
 * tests set the static ProgramController.User.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Launcher.Internal.Model.Api;
using Launcher.Internal.Model.Program;
using Launcher.Internal.Model.Types;
using Launcher.Properties;
using Xunit;

namespace Launcher.Tests
{
    [Collection("Server")]
    public class StatusTests
    {
        [Fact]
        public void ServerInformationCountsOnlineStationsAndTrainsOfTheRegion()
        {
            // The last argument picks the region. Region 0 should give one train and two stations,
            // and region 3 one of each. The tuple checks both out values in a single assert.
            new ProgramController().GetServerInformation(out var trains, out var stations, 0);
            Assert.Equal((1, 2), (trains, stations));
            new ProgramController().GetServerInformation(out trains, out stations, 3);
            Assert.Equal((1, 1), (trains, stations));
        }

        [Fact]
        public void AccessTokenIsEmptyActiveInactiveOrError()
        {
            var controller = new ProgramController();
            // The arguments are login, password, save-data flag, language, intro flag and install
            // path, in that order. No Authentication call has run yet, so the token is empty.
            ProgramController.User = new User("Tester", "secret", false, "English", true, string.Empty);
            Assert.Equal(ProgramController.TokenStatus.Empty, controller.IsValidAccessToken());

            ProgramController.User.Authentication();
            Assert.Equal(ProgramController.TokenStatus.Active, controller.IsValidAccessToken());

            // Overwriting the issued token with a fixed string must give Inactive, so the status
            // depends on the token's value, not just on it being non-empty.
            ProgramController.User.Token = "0123456789abcdef";
            Assert.Equal(ProgramController.TokenStatus.Inactive, controller.IsValidAccessToken());

            Assert.Equal(ProgramController.TokenStatus.Error, ServerFixture.WithoutServer(controller.IsValidAccessToken));
        }

        [Fact]
        public async Task NewsFeedIsReadAndEmptyWithoutServer()
        {
            // GetContent returns the response body as a string, so the feed must parse as XML with
            // exactly two item elements.
            var feed = XDocument.Parse(await Api.GetContent(Settings.Default.NewsAddress));
            Assert.Equal(2, feed.Descendants("item").Count());
            // An address that cannot be reached must give an empty string, not an exception.
            Assert.Equal(string.Empty, await Api.GetContent(ServerFixture.Unreachable + "feed/"));
        }

        [Fact]
        public void LogAppendsToTheDailyFileInANewFolder()
        {
            // Deleting the logs folder recursively makes Log create the folder itself.
            if (Directory.Exists(ProgramController.LogsDirectory())) Directory.Delete(ProgramController.LogsDirectory(), true);
            // A fresh GUID keeps the record from matching text left by earlier runs.
            var record = Guid.NewGuid().ToString();
            ProgramController.Log(record);
            ProgramController.Log(record + "-next");
            // Both records must be in one file, so the second Log call appends rather than
            // overwrites.
            var log = File.ReadAllText(Path.Combine(ProgramController.LogsDirectory(), $"Log_{DateTime.Now:yyyy-MM-dd}.txt"));
            Assert.Contains(record, log);
            Assert.Contains(record + "-next", log);
        }
    }
}
