/*
 * JSON model of a release: version, hash, date, type, mirrors, file list, active flag, patches and
 * access group ids. It also checks whether the running launcher meets the release's minimum
 * launcher version.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Launcher.Internal.Model.Program;

namespace Launcher.Internal.Model.Types;

public class Release
{
    [JsonProperty("Version")] public string Version;
    [JsonProperty("MinimalLauncherVersion")] public string MinimalLauncherVersion;
    [JsonProperty("CrcHash")] public string CrcHash;
    [JsonProperty("Date")] public string Date;
    [JsonProperty("Type")] public string Type;
    [JsonProperty("Mirrors")] public List<Mirror> Mirrors;
    [JsonProperty("Files")] public List<FileInfo> Files;
    [JsonProperty("Active")] public bool Active;
    [JsonProperty("Patches")] public List<Patch> Patches;
    [JsonProperty("AccessGroups")] public List<int> AccessGroups;

    /// <summary>
    /// MinimalLauncherVersion is not a constructor parameter, so Json.NET assigns it from the JSON
    /// after this constructor returns.
    /// </summary>
    [JsonConstructor]
    public Release(string version, string crcHash, string date, string type, List<Mirror> mirrors,
        List<FileInfo> files,
        bool active, List<Patch> patches, List<int> accessGroups)
    {
        this.Version = version;
        this.CrcHash = crcHash;
        this.Date = date;
        this.Type = type;
        this.Mirrors = mirrors;
        this.Files = files;
        this.Active = active;
        this.Patches = patches;
        this.AccessGroups = accessGroups;
    }

    public bool ValidLauncherVersion()
    {
        return new Version(ProgramController.LauncherVersion.Major, ProgramController.LauncherVersion.Minor,
            ProgramController.LauncherVersion.Build) >=
               System.Version.Parse(MinimalLauncherVersion);
    }
}
