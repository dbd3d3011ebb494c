/*
 * JSON record for one file entry: a path, a CRC32 hash as text and a type string. Json.NET fills
 * it through the marked constructor, matching parameters to keys by name.
 */
using Newtonsoft.Json;

namespace Launcher.Internal.Model.Types;

public class FileInfo
{
    [JsonProperty("FilePath")] public string FilePath;
    [JsonProperty("FileCrc32Hash")] public string FileCrc32Hash;
    [JsonProperty("Type")] public string Type;

    [JsonConstructor]
    public FileInfo(string filePath, string fileCrc32Hash, string type)
    {
        this.FilePath = filePath;
        this.FileCrc32Hash = fileCrc32Hash;
        this.Type = type;
    }
}
