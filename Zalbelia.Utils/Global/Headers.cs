namespace Zalbelia.Utils.Global;

/// <summary>
/// A set of static fields for header naming. Ensures we have consistentcy across all projects
/// </summary>
public static class Headers
{
  /// <summary>
  /// The Zalbelia Filter header
  /// </summary>
  public const string X_FILTER = "X-Filter";
  /// <summary>
  /// Columns header, used with the Zalbelia Filter package
  /// </summary>
  public const string X_COLUMNS = "X-Columns";
  /// <summary>
  /// The Paging header, used with the Zalbelia Filter package
  /// </summary>
  public const string X_PAGING = "X-Paging";
  /// <summary>
  /// The sort header, used with the Zalbelia Filter package
  /// </summary>
  public const string X_SORT = "X-Sort";
  /// <summary>
  /// THe arbitrary options header for backed by the Zalbelia Filter package
  /// </summary>
  public const string X_OPTIONS = "X-Options";
  /// <summary>
  /// The standardized Authorization header for normal api backed authentication
  /// </summary>
  public const string AUTHORIZATION = "Authorization";
  /// <summary>
  /// Cognito JWT header for ongoing token expiration disabling Cognito Disabled User use
  /// </summary>
  public const string X_AUTHORIZATION_COGNITO = "X-Authorization-Cognito";
  /// <summary>
  /// The Db_Id header for the db swapping and hubs
  /// </summary>
  public const string X_DB_ID = "X-Db-Id";
  /// <summary>
  /// The organization header, for middleware level support
  /// </summary>
  public const string X_ORGANIZATION_ID = "X-Organization-Id";
  /// <summary>
  /// The X-API-Key for middleware validation
  /// </summary>
  public const string X_API_KEY = "X-Api-Key";
}
