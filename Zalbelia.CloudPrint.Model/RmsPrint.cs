/*
 * RmsPrintReq asks to print a stored file on a printer chosen by Guid; RmsPrintRes returns the
 * created PrinterJob.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class RmsPrintReq {

    [JsonProperty("printer")]
    public required Guid Printer { get; set; }

    [JsonProperty("s3StoragePath")]
    public required string S3StoragePath { get; set; }

    [JsonProperty("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Optional, so a request that omits it sends 0 copies.
    /// </summary>
    [JsonProperty("copies")]
    public int Copies { get; set; }
}

public class RmsPrintRes {

    [JsonProperty("printerJob")]
    public required PrinterJob PrinterJob { get; set; }
}
