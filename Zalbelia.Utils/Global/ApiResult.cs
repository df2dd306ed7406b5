/*
 * JSON response envelope carrying a list of records, paging and a message. Records and Paging are
 * never handed out as null.
 */
using Newtonsoft.Json;

namespace Zalbelia.Utils.Global;

public class ApiResult<T>
{
    private List<T>? records;
    private ApiPaging? apiPaging;

    public ApiResult()
    {
        Records = new List<T>();
        Paging = new ApiPaging();
    }

    [JsonProperty("records")]
    public List<T> Records
    {
        get
        {
            if (records == null)
                return new List<T>(0);
            return records;
        }
        set
        {
            // A null assigned here, including a JSON null, becomes an empty list, so callers can
            // iterate without checks.
            if (value == null)
                records = new List<T>(0);
            else
                records = value;
        }
    }

    [JsonProperty("paging")]
    public ApiPaging Paging
    {
        get
        {
            if (apiPaging == null)
                return new ApiPaging();
            return apiPaging;
        }
        set
        {
            // A null here likewise becomes an ApiPaging with all three values null.
            if (value == null)
                apiPaging = new ApiPaging();
            else
                apiPaging = value;
        }
    }

    /// <summary>
    /// Message has no default and may be null.
    /// </summary>
    [JsonProperty("message")]
    public ApiResultMessage Message { get; set; }
}
