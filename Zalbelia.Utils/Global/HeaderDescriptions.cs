namespace Zalbelia.Utils.Global;

/// <summary>
/// A set of header descriptions used globally for each of the possible future header options
/// </summary>
public static class HeaderDescriptions
{
  /// <summary>
  /// The description for the Zalbelia Filter package
  /// </summary>
  public const string X_FILTER = "A nested list of filter requirements";
  /// <summary>
  /// The description for the Zalbelia Filter package and column filtering
  /// </summary>
  public const string X_COLUMNS = "A list of columns to return, null or empty returns all columns";
  /// <summary>
  /// The description for the <see cref="HeaderDescriptions.X_PAGING"/> header
  /// </summary>
  public const string X_PAGING = "Paging requirements";
  /// <summary>
  /// The description for the <see cref="HeaderDescriptions.X_SORT"/> header
  /// </summary>
  public const string X_SORT = "An ordered list of sorting requirements";
  /// <summary>
  /// The description for the <see cref="HeaderDescriptions.X_OPTIONS"/> header
  /// </summary>
  public const string X_OPTIONS = "An object with properties and values that get evaluated as key/value pairs";
}
