/*
 * One download source: an optional name, a URL and a float balance value. The two-argument
 * constructor leaves Name null, and the parameterless one leaves every field at its default.
 */
using Newtonsoft.Json;

namespace Launcher.Internal.Model.Types;

public class Mirror
{
    [JsonProperty("Name")] public string Name;
    [JsonProperty("Url")] public string Url;
    [JsonProperty("BalanceValue")] public float BalanceValue;

    public Mirror() { }

    public Mirror(string url, float balanceValue)
    {
        Url = url;
        BalanceValue = balanceValue;
    }

    [JsonConstructor]
    public Mirror(string name, string url, float balanceValue)
    {
        Name = name;
        Url = url;
        BalanceValue = balanceValue;
    }
}
