/*
 * JSON shape for one page of items with optional page number, page size and total count, tagged by
 * a fixed name.
 */
using Newtonsoft.Json;

namespace Zalbelia.DataStructure;

public class PagingResult<T> {
    [JsonProperty("name")]
    public string Name { get; } = "paging##";
    
    [JsonProperty("value")]
    public required List<T> Value { get; set; }
    
    [JsonProperty("page")]
    public long? Page { get; set; }

    [JsonProperty("pageSize")]
    public long? PageSize { get; set; }

    [JsonProperty("total")]
    public long? Total { get; set; }
}
