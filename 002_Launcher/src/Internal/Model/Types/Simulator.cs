/*
 * JSON record of a simulator install: its version, default flag, path and patch level. Release is
 * attached at runtime but never serialized.
 */
using System.IO;
using Newtonsoft.Json;

namespace Launcher.Internal.Model.Types;

public class Simulator
{
    [JsonProperty("Version")] public string Version;
    [JsonProperty("IsDefault")] public bool IsDefault;
    [JsonProperty("Path")] public string Path;
    [JsonIgnore] public Release Release;

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, PropertyName = "Patch")]
    public string Patch = "0.0.0";

    [JsonConstructor]
    public Simulator(string version, bool isDefault, string path, string patch)
    {
        this.Version = version;
        this.IsDefault = isDefault;
        this.Path = path;
        // A null patch keeps the "0.0.0" value from the field initializer.
        this.Patch = patch ?? this.Patch;
    }

    /// <summary>
    /// Returns false when Path is null or when no file exists at that path.
    /// </summary>
    public bool Exist()
    {
        return this.Path != null && File.Exists(this.Path);
    }
}
