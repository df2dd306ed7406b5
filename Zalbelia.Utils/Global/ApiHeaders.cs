/*
 * Plain holder for five string slots (filter, columns, paging, sort and options) with no JSON name
 * attributes.
 */
namespace Zalbelia.Utils.Global;

public class ApiHeaders
{
    public string Filter { get; set; }
    public string Columns { get; set; }

    public string Paging { get; set; }
    public string Sort { get; set; }
    public string Options { get; set; }
}
