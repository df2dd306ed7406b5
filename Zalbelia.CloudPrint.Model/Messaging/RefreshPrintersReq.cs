/*
 * Message asking for a printer refresh with only an Id; MessageType defaults to RefreshPrinters,
 * written to JSON as 2.
 */
namespace Zalbelia.CloudPrint.Model.Messaging;

using Newtonsoft.Json;

public class RefreshPrintersReq : IPrintCloudMessage
{
    [JsonProperty("id")]
    public required string Id { get; set; }

    [JsonProperty("messageType")]
    public MessageType MessageType { get; set; } = MessageType.RefreshPrinters;
}
