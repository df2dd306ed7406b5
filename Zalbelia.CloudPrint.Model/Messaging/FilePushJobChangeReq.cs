/*
 * Message that reports a file-push job change, identified only by its Id.
 */
namespace Zalbelia.CloudPrint.Model.Messaging;

using Newtonsoft.Json;

public class FilePushJobChangeReq : IPrintCloudMessage
{
    [JsonProperty("id")]
    public required string Id { get; set; }

    /// <summary>
    /// Unlike the other messages, MessageType is marked required, so initializers must set it; its
    /// default serializes as 7.
    /// </summary>
    [JsonProperty("messageType")]
    public required MessageType MessageType { get; set; } = MessageType.FilePushChangeJob;
}
