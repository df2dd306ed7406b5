/*
 * UpdatePrintersRq sends printer names and page sizes; UpdatePrinterRsp returns the resulting
 * Printer list.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class UpdatePrintersRq
{
    [JsonProperty("printerNames")]
    public List<string> PrinterNames { get; set; }

    /// <summary>
    /// Each string key maps to a list of PrinterPageSize entries; neither collection is required,
    /// so either may be null.
    /// </summary>
    [JsonProperty("printerPageSizes")]
    public Dictionary<string,List<PrinterPageSize>> PrinterPageSizes  { get; set; }
}

public class UpdatePrinterRsp
{
    [JsonProperty("printers")]
    public required List<Printer> Printers { get; set; }
}
