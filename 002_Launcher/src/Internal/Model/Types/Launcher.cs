/*
 * JSON model of launcher metadata: a version string, the download mirrors and the changelog
 * entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Launcher.Internal.Model.Types;

public class Launcher
{
    [JsonProperty("Version")] public string Version;
    [JsonProperty("Mirrors")] public List<Mirror> Mirrors;
    [JsonProperty("Changelog")] public List<ChangeLog> ChangeLogs;

    /// <summary>
    /// Defaults to version "0.0.0" with one mirror of balance 1.0. Like the two-argument
    /// constructor, it leaves ChangeLogs null.
    /// </summary>
    public Launcher() : this("0.0.0",
        new List<Mirror> { new("https://mirror.example/lorberel-setup.exe", 1.0f) })
    {
    }

    public Launcher(string version, List<Mirror> mirrors)
    {
        Version = version;
        Mirrors = mirrors;
    }

    [JsonConstructor]
    public Launcher(string version, List<Mirror> mirrors, List<ChangeLog> changeLogs)
    {
        Version = version;
        Mirrors = mirrors;
        ChangeLogs = changeLogs;
    }
}
