/*
 * JSON model of a patch: its version, CRC hash and date as strings, plus the mirrors listed for
 * it. All fields are filled through the marked constructor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Launcher.Internal.Model.Types;

public class Patch
{
    [JsonProperty("Version")] public string Version;
    [JsonProperty("CrcHash")] public string CrcHash;
    [JsonProperty("Date")] public string Date;
    [JsonProperty("Mirrors")] public List<Mirror> Mirrors;

    [JsonConstructor]
    public Patch(string version, string crcHash, string date, List<Mirror> mirrors)
    {
        this.Version = version;
        this.CrcHash = crcHash;
        this.Date = date;
        this.Mirrors = mirrors;
    }
}
