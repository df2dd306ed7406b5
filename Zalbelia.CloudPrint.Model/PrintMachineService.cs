/*
 * A print-machine service record with its own Guid, user name, machine name and display name, tied
 * to an organization and location.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class PrintMachineService : BaseModel
{
    public Guid UniversalId { get; set; }
    public string Username { get; set; }
    public string MachineName { get; set; }
    public Organization Organization { get; set; }
    public Location Location { get; set; }
    public string Name { get; set; }
}
