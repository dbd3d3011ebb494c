/*
 * Login and launcher states. ServerError is -1, so the default value 0 is StartUp and the rest
 * count upward.
 */
namespace Launcher.Internal.Enum
{
    public enum UserStatus
    {
        ServerError = -1,
        StartUp,
        Recheck,
        NoInternetConnection,
        BadUsername,
        BadPasswordOrInactive,
        Banned,
        Logged,
        PlayReady,
        ApiFlood
    }
}
