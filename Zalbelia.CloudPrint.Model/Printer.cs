/*
 * A printer owned by one print-machine service and organization, identified by a Guid besides the
 * inherited Id, with name, alias and description.
 */
namespace Zalbelia.CloudPrint.Model;

using System;
using Newtonsoft.Json;

public class Printer : BaseModel
{
    public Organization Organization { get; set; }
    public PrintMachineService PrintMachineService { get; set; }
    public Guid UniversalId { get; set; }
    public string Name { get; set; }
    public string Alias { get; set; }
    public string Description { get; set; }
}
