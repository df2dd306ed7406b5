/*
 * Result message with a token, optional token data, text, and a type that defaults to Success.
 */
using Newtonsoft.Json;

namespace Zalbelia.Utils.Global;

public class ApiResultMessage
{
    [JsonProperty("token")]
    public string Token { get; set; }

    [JsonProperty("tokenData")]
    public Dictionary<string, string>? TokenData { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("type")]
    public ApiResultMessageType Type { get; set; } = ApiResultMessageType.Success;

    /// <summary>
    /// Without a JsonProperty attribute, this serializes under its C# name DefaultValue.
    /// </summary>
    public string DefaultValue { get; set; }
}
