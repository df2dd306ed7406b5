/*
 * A print job entity pointing to a stored file, the target printer, its service and organization;
 * every reference member is required.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class PrinterJob : BaseModel {
    public required string FileStoragePath { get; set; }
    public required string Name { get; set; }
    public required Organization Organization { get; set; }
    public required Printer Printer { get; set; }
    public required PrintMachineService PrintMachineService { get; set; }
    /// <summary>
    /// Not required, so a job created without it keeps the int default of 0.
    /// </summary>
    public int Copies { get; set; }
}
