/*
 * Supported languages, each with a DescriptionAttribute holding a culture tag that the Description
 * extension reads.
 */
using System.ComponentModel;

namespace Launcher.Internal.Enum
{
    public enum Language
    {
        [Description("en-GB")] English,
        [Description("pl-PL")] Polish,
        [Description("de-DE")] Germany,
        [Description("cz-CZ")] Czech
    }
}
