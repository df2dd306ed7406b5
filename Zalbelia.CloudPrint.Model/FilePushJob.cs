/*
 * FilePushJob is the stored job entity; FilePushJobAddReq asks to add one and FilePushJobAddRes
 * returns the created job.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class FilePushJob : BaseModel {
    public required string FileStoragePath { get; set; }
    public required string Name { get; set; }
    public required Organization Organization { get; set; }
    public required FilePushDirectoryMap FilePushDirectoryMap { get; set; }
    public required PrintMachineService PrintMachineService { get; set; }
}

public class FilePushJobAddReq
{
    [JsonProperty("fileStoragePath")]
    public required string FileStoragePath { get; set; }

    [JsonProperty("fileNameAndExtension")]
    public required string FileNameAndExtension { get; set; }

    /// <summary>
    /// The JSON key says "filePushDirectoryMap" but the value is only the map's Guid, matching
    /// FilePushDirectoryMap.UniversalId.
    /// </summary>
    [JsonProperty("filePushDirectoryMap")]
    public required Guid FilePushDirectoryMapUniversalId { get; set; }
}

/// <summary>
/// Returns the whole FilePushJob object, with its organization, map and service objects, instead of
/// the Guid sent in the request.
/// </summary>
public class FilePushJobAddRes
{
    [JsonProperty("filePushJob")]
    public required FilePushJob FilePushJob { get; set; }
}
