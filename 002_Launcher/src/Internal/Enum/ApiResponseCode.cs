/*
 * Numeric outcome codes for API calls, numbered 10 to 18. Zero, the RespCode of a failed request,
 * has no member.
 */
namespace Launcher.Internal.Enum
{
    public enum ApiResponseCode
    {
        QuerySuccessful = 10,
        UnknowMethods = 11,
        CantAccessDirectly = 12,
        CantAccessWithoutToken = 13,
        AuthorizationError = 14,
        InputDataError = 15,
        ConnectionError = 16,
        TooManyFailedLoginAttempts = 17,
        TooManyApiRequests = 18
    }
}
