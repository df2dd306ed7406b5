/*
 * Carries a single location string, read from or written to the JSON key "location".
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class AdobeLocation
{
    [JsonProperty("location")]
    public string Location { get; set; }
}
