/*
 * JSON shape of one sort instruction: a field name and an order string.
 */
using Newtonsoft.Json;

namespace Zalbelia.Utils.Global;

public class ApiSort
{
    [JsonProperty("field")]
    public string Field { get; set; }

    [JsonProperty("order")]
    public string Order { get; set; }
}
