/*
 * Links a local directory to a storage directory path for one organization and print-machine
 * service; Hidden is a plain flag.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class FilePushDirectoryMap : BaseModel
{
    public string Name { get; set; }
    public Organization Organization { get; set; }
    public PrintMachineService PrintMachineService { get; set; }
    /// <summary>
    /// FilePushJobAddReq refers to a map by this Guid, not by the inherited long Id.
    /// </summary>
    public Guid UniversalId { get; set; }
    public string S3DirectoryPath { get; set; }
    public string LocalDirectoryPath { get; set; }
    public bool Hidden { get; set; }
}
