/*
 * Holds HTTP header names, a media type and HTTP method names as compile-time constants.
 */
namespace Zalbelia.Utils;

public static class CommonHeaders
{
    /// <summary>
    /// COGNITO and COGNITO_TOKEN hold the same header name, so either constant refers to the same
    /// header.
    /// </summary>
    public const string COGNITO = "X-Authorization-Cognito";
    public const string FILTER = "X-Filter";
    public const string COLUMNS = "X-Columns";
    public const string PAGING = "X-Paging";
    public const string SORT = "X-Sort";
    public const string OPTIONS = "X-Options";
    public const string CONTENT_TYPE = "Content-Type";
    public const string ACCEPT = "Accept";
    public const string TOTAL_COUNT = "X-Total-Count";
    public const string SECURITY_TOKEN = "x-amz-security-token";
    public const string COGNITO_TOKEN = "X-Authorization-Cognito";
    public const string RELATIONSHIP_HEADER = "X-Relationship";
    public const string RELATIONSHIP_ID = "X-Relationship-Id";
    public const string SESSION_TOKEN = "X-Session-Token";
    public const string API_KEY = "X-API-Key";
    public const string CLUSTER_API_KEY = "X-Cluster-API-Key";
    public const string DEVOPS_API_KEY = "X-DevOps-API-Key";

    /// <summary>
    /// The remaining constants are a media-type value, two CORS response header names and three
    /// HTTP method names.
    /// </summary>
    public const string APPLICATION_JSON = "application/json";
    public const string CORS_ALLOW_ORIGIN = "Access-Control-Allow-Origin";
    public const string CORS_ALLOW_METHODS = "Access-Control-Allow-Methods";
    public const string METHOD_POST = "POST";
    public const string METHOD_OPTIONS = "OPTIONS";
    public const string METHOD_GET = "GET";
}
