/*
 * JSON-mapped changelog entry: a Version, a date kept as plain text, and note lines.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Launcher.Internal.Model.Types;

public class ChangeLog
{
    [JsonProperty("Version")] public Version Version;
    [JsonProperty("Date")] public string Date;
    [JsonProperty("Notes")] public List<string> Notes;
}
