/*
 * An organization with a name and an int GlobalDbId kept separately from the inherited long Id.
 */
namespace Zalbelia.CloudPrint.Model;

public class Organization : BaseModel {
    public int GlobalDbId { get; set; }
    public string Name { get; set; }
}
