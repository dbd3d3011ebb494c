/*
 * Shape of every API reply. Message is typed object, so any JSON value for it deserializes.
 */
using Newtonsoft.Json;

namespace Launcher.Internal.Model.Api
{
    public class ApiResponse
    {
        [JsonProperty("Success")] public bool Success;
        [JsonProperty("RespCode")] public short RespCode;
        [JsonProperty("Message")] public object Message;
    }
}
