/*
 * Carries a message id and the value to fill in for it; both strings are required.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class RpcFillReq {
    [JsonProperty("messageId")]
    public required string MessageId { get; set; }

    [JsonProperty("value")]
    public required string Value { get; set; }
}
