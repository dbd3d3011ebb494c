/*
 * JSON record for one image entry. Author, title, link, publish date and description are plain
 * strings, alongside the image Url and a CRC hash string. Json.NET builds it through the marked
 * constructor, matching each parameter to the JSON key of the same name.
 */
using Newtonsoft.Json;

namespace Launcher.Internal.Model.Types;

public class Image
{
    [JsonProperty("Author")] public string Author;
    [JsonProperty("Title")] public string Title;
    [JsonProperty("Link")] public string Link;
    [JsonProperty("PublishDate")] public string PublishDate;
    [JsonProperty("Description")] public string Description;
    [JsonProperty("Url")] public string Url;
    [JsonProperty("CrcHash")] public string CrcHash;
    
    [JsonConstructor]
    public Image(string author, string title, string link, string publishDate, string description, string url,
                 string crcHash)
    {
        this.Author = author;
        this.Title = title;
        this.Link = link;
        this.PublishDate = publishDate;
        this.Description = description;
        this.Url = url;
        this.CrcHash = crcHash;
    }
}
