/*
 * Tests user settings and login outcomes. Settings are saved and loaded back, and authentication
 * gives one UserStatus per case: success, bad password, unknown user, ban, too many attempts and
 * no server. Every login goes through LogIn, which replaces the static ProgramController.User.
 */
using System.Collections.Generic;
using Launcher.Internal.Enum;
using Launcher.Internal.Model.Program;
using Launcher.Internal.Model.Types;
using Xunit;

namespace Launcher.Tests
{
    [Collection("Server")]
    public class UserTests
    {
        /// <summary>
        /// A new User is made on each call, so no token or status carries over from the previous
        /// attempt.
        /// </summary>
        private static UserStatus LogIn(string login, string password)
        {
            ProgramController.User = new User(login, password, false, "English", true, string.Empty);
            ProgramController.User.Authentication();
            return ProgramController.User.Status;
        }

        [Fact]
        public void SavedSettingsLoadBackIntoANewUser()
        {
            // With the save-data flag true, login and password load back along with language,
            // intro flag and install path.
            new User("Driver", "secret", true, "Polish", false, "/games").SaveUserSettings();
            var user = new User();
            user.LoadUserSettings();
            Assert.Equal(("Driver", "secret", true, "Polish", false, "/games"),
                (user.Login, user.Password, user.SaveUserData, user.Language, user.ShowIntro, user.InstallPath));

            // With the flag false, login and password load back as empty strings, but language and
            // intro flag are still kept.
            new User("Driver", "secret", false, "Czech", true, "/games").SaveUserSettings();
            user = new User();
            user.LoadUserSettings();
            Assert.Equal((string.Empty, string.Empty, "Czech", true), (user.Login, user.Password, user.Language, user.ShowIntro));
        }

        [Fact]
        public void AuthenticationLogsInWithTokenAndGroups()
        {
            // A login with a leading space is still expected to succeed.
            Assert.Equal(UserStatus.Logged, LogIn(" Tester", "secret"));
            Assert.True(ProgramController.User.Logged);
            Assert.NotEmpty(ProgramController.User.Token);
            // The user should end up in groups 0 and 1, in that order.
            Assert.Equal(new List<int> { 0, 1 }, ProgramController.User.Groups);
        }

        [Fact]
        public void AuthenticationFailuresGiveTheStatusTheLoginWindowShows()
        {
            Assert.Equal(UserStatus.BadPasswordOrInactive, LogIn("Tester", "wrong"));
            Assert.False(ProgramController.User.Logged);
            Assert.Equal(UserStatus.BadUsername, LogIn("Nobody", "secret"));
            Assert.Equal(UserStatus.Banned, LogIn("Vandal", "secret"));

            // After five wrong passwords for the same account, even the right password should give
            // ApiFlood.
            for (var attempt = 0; attempt < 5; attempt++)
                Assert.Equal(UserStatus.BadPasswordOrInactive, LogIn("Driver", "wrong"));
            Assert.Equal(UserStatus.ApiFlood, LogIn("Driver", "secret"));

            // Without the server, authentication should give ServerError rather than throw.
            Assert.Equal(UserStatus.ServerError, ServerFixture.WithoutServer(() => LogIn("Tester", "secret")));
        }
    }
}
