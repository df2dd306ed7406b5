/*
 * Ping message carrying only an Id; its MessageType defaults to Ping, written to JSON as the
 * number 3.
 */
namespace Zalbelia.CloudPrint.Model.Messaging;

using Newtonsoft.Json;

public class PingReq : IPrintCloudMessage
{
    [JsonProperty("id")]
    public required string Id { get; set; }

    [JsonProperty("messageType")]
    public MessageType MessageType { get; set; } = MessageType.Ping;
}
