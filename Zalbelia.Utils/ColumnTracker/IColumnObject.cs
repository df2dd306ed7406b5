namespace Zalbelia.Utils.ColumnTracker;

#pragma warning disable CA1040
/// <summary>
/// An object containing sub columns used for creating column lists
/// </summary>
public interface IColumnObject : IColumnValue
{
  /// <summary>
  /// Clean follow up calls after When.Column().Any() methods, ensures chaining with the original column enabled
  /// </summary>
  /// <returns>true</returns>
  bool HasColumn();

  /// <summary>
  /// Setups tracker to pick up child columns for the provided <paramref name="fieldName"/> for unpaired object
  /// </summary>
  /// <param name="fieldName">The field name no reflection being used therefore string is the way</param>
  /// <returns><see cref="IColumnObject"/></returns>
  IColumnObject WithChild(string fieldName);

  /// <summary>
  /// Setups the column tracker when we encounter a list of unpaired objects
  /// </summary>
  /// <remarks>
  /// Called child even though arrays are not object based, but this is eventually returned as a child property of a parent object eventually
  /// </remarks>
  /// <param name="fieldName">The field name being checked</param>
  /// <returns><see cref="IColumnArray"/></returns>
  IColumnArray WithChildren(string fieldName);

  /// <summary>
  /// Checks to see if not just this object in question has been defined, but whether any in the entire object tree have been defined
  /// </summary>
  /// <param name="field">Object field to check if has been</param>
  /// <returns>Boolean</returns>
  bool Contains(string field);
}
