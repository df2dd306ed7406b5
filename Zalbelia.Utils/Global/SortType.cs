namespace Zalbelia.Utils.Global;

/// <summary>
/// A short wrapper for dynamic sorting methods.
/// </summary>
public static class SortType
{
  /// <summary>
  /// The Sql asc sorting method in all upper case
  /// </summary>
  public const string ASCENDING = "ASC";

  /// <summary>
  /// The Sql desc sorting method in all upper case
  /// </summary>
  public const string DESCENDING = "DESC";
}
