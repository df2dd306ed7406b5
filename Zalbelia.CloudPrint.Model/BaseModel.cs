/*
 * Supplies the fields every model entity here inherits: a long Id plus creation and update
 * timestamps and the users who made them.
 */
namespace Zalbelia.CloudPrint.Model;

using Zalbelia.Utils.Convert;
using Newtonsoft.Json;

public class BaseModel {
    public long Id { get; set; }

    /// <summary>
    /// Both timestamps are read and written through ZalbeliaJsonType rather than Newtonsoft's
    /// default DateTime handling.
    /// </summary>
    [ JsonConverter(typeof(ZalbeliaJsonType)) ]
    public DateTime CreatedDateTime { get; set; }
    public string CreatedBy { get; set; }

    [ JsonConverter(typeof(ZalbeliaJsonType)) ]
    public DateTime UpdatedDateTime { get; set; }
    public string UpdatedBy { get; set; }
}
