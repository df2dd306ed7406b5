namespace Zalbelia.Utils.Global;

/// <summary>
/// A short wrapper for dynamic sorting methods.
/// </summary>
public static class GlobalSortType
{
  /// <summary>
  /// The Sql asc sorting method in all lower case
  /// </summary>
  public const string ASCENDING = "asc";

  /// <summary>
  /// The Sql desc sorting method in all lower case
  /// </summary>
  public const string DESCENDING = "desc";
}
