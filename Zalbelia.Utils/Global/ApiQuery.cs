/*
 * JSON request shape bundling filters, selected columns, paging, sort order and a free-form
 * options map.
 */
using Newtonsoft.Json;

namespace Zalbelia.Utils.Global;

public class ApiQuery
{
    public ApiQuery()
    {
    }

    /// <summary>
    /// Shallow copy: the lists, paging object and options map are the same instances as in the
    /// source, so changing one query's Filters list changes the other's.
    /// </summary>
    public ApiQuery(ApiQuery apiQuery)
    {
        Columns = apiQuery.Columns;
        Filters = apiQuery.Filters;
        Options = apiQuery.Options;
        Paging = apiQuery.Paging;
        Sort = apiQuery.Sort;
    }

    [JsonProperty("filters")]
    public List<ApiFilter>? Filters { get; set; }

    [JsonProperty("columns")]
    public List<string>? Columns { get; set; }

    [JsonProperty("paging")]
    public ApiPaging? Paging { get; set; }

    [JsonProperty("sort")]
    public List<ApiSort>? Sort { get; set; }

    [JsonProperty("options")]
    public Dictionary<string, object> Options { get; set; }
}
