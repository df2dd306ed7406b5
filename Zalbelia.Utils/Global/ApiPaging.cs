/*
 * Paging state serialized as page, pageSize and totalCount. All three are nullable, so a field
 * absent from the JSON stays null.
 */
using Newtonsoft.Json;

namespace Zalbelia.Utils.Global;

public class ApiPaging
{
    public ApiPaging()
    {
    }

    /// <summary>
    /// Copies the three values; the two instances share nothing afterwards.
    /// </summary>
    public ApiPaging(ApiPaging apiPaging)
    {
        Page = apiPaging.Page;
        PageSize = apiPaging.PageSize;
        TotalCount = apiPaging.TotalCount;
    }

    [JsonProperty("page")]
    public int? Page { get; set; }

    [JsonProperty("pageSize")]
    public int? PageSize { get; set; }

    [JsonProperty("totalCount")]
    public int? TotalCount { get; set; }
}
