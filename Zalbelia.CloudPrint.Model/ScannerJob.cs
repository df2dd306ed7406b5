/*
 * ScannerJob stores a string payload for one scanner; ScannerJobAddReq names the scanner by Guid
 * and ScannerJobAddRes returns the created job.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class ScannerJob : BaseModel {
    public required string Payload { get; set; }
    public required string Name { get; set; }
    public required Organization Organization { get; set; }
    public required Scanner Scanner { get; set; }
    public required PrintMachineService PrintMachineService { get; set; }
}

public class ScannerJobAddReq
{
    [JsonProperty("payload")]
    public required string Payload { get; set; }

    /// <summary>
    /// The JSON key "scanner" holds only the scanner's Guid, matching Scanner.UniversalId.
    /// </summary>
    [JsonProperty("scanner")]
    public required Guid ScannerUniversalId { get; set; }
}

public class ScannerJobAddRes
{
    [JsonProperty("scannerJob")]
    public required ScannerJob ScannerJob { get; set; }
}
