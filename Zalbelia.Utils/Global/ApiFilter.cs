/*
 * JSON shape of one query filter: the field it applies to, a filter type string and an untyped
 * value.
 */
using Newtonsoft.Json;

namespace Zalbelia.Utils.Global;

public class ApiFilter
{
    public const string ValueComputer = "`|#";

    [JsonProperty("field")]
    public string Field { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("value")]
    public object Value { get; set; }
}
