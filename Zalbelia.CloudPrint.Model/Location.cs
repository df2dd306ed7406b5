/*
 * Names a site of an organization with its address, description and DepotId string.
 */
namespace Zalbelia.CloudPrint.Model;

public class Location : BaseModel {
    public Organization Organization { get; set; }
    public Address Address { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string DepotId { get; set; }
}
