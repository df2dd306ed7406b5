/*
 * Reports a finished print job by its long job Id and the printer's Guid, the same types as
 * BaseModel.Id and Printer.UniversalId.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class PrintJobCompletedReq
{
    [JsonProperty("printJobId")]
    public long PrintJobId { get; set; }

    [JsonProperty("printerUniqueId")]
    public Guid PrinterUniqueId { get; set; }
}
