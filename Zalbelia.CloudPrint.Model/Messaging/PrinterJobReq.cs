/*
 * Message that delivers one PrinterJob under "printerJob"; MessageType defaults to PrintJob,
 * written as 1, so callers only set Id and PrinterJob.
 */
namespace Zalbelia.CloudPrint.Model.Messaging;

using Newtonsoft.Json;

public class PrinterJobReq : IPrintCloudMessage
{
    [JsonProperty("id")]
    public required string Id { get; set; }

    [JsonProperty("printerJob")]
    public required PrinterJob PrinterJob { get; set; }

    [JsonProperty("messageType")]
    public MessageType MessageType { get; set; } = MessageType.PrintJob;
}
