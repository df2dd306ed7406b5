using System.Linq.Expressions;

namespace Zalbelia.Utils.ColumnTracker;

#pragma warning disable CA1040
/// <summary>
/// Generic based implementation of <see cref="IColumnObject"/>
/// </summary>
/// <typeparam name="T">The object type to generate a tracked object for</typeparam>
public interface IColumnObjectGeneric<T> : IColumnObject
{
  /// <summary>
  /// Remove a previously added column by field in question, used for removing hidden fields at times
  /// </summary>
  /// <param name="column">A lambda expression to get the field being removed</param>
  /// <typeparam name="TR">The return type</typeparam>
  void RemoveColumn<TR>(Expression<Func<T, TR>> column);

  /// <summary>
  /// Checks to see if not just this object in question has been defined, but whether any in the entire object tree have been defined
  /// </summary>
  /// <param name="field">Object field to check if has been</param>
  /// <typeparam name="TR">The field return type</typeparam>
  /// <returns>Boolean</returns>
  bool Contains<TR>(Expression<Func<T, TR>> field);

  /// <summary>
  /// Checks to see if any of the provided <paramref name="fields"/> have been defined
  /// </summary>
  /// <param name="fields">Object fields to check</param>
  /// <typeparam name="TR">The field return type</typeparam>
  /// <returns>Boolean</returns>
  bool Any<TR>(params Expression<Func<T, TR>>[] fields);

  /// <summary>
  /// Setups tracker to pick up child columns for the provided <paramref name="field"/> with an object type of <typeparamref name="TR"/>
  /// </summary>
  /// <param name="field">The field name no reflection being used therefore string is the way</param>
  /// <typeparam name="TR">The sub object types used for child column tracking</typeparam>
  /// <returns><see cref="IColumnObject"/></returns>
  IColumnObjectGeneric<TR> WithChild<TR>(Expression<Func<T, TR>> field)
    where TR : class;

  /// <summary>
  /// Setups the column tracker when we encounter a list of objects defined by <typeparamref name="TR"/> type
  /// </summary>
  /// <remarks>
  /// Called child even though arrays are not object based, but this is eventually returned as a child property of a parent object eventually
  /// </remarks>
  /// <param name="field">The field name being checked</param>
  /// <typeparam name="TR">The type object in the array</typeparam>
  /// <returns><see cref="IColumnObject"/></returns>
  IColumnArrayGeneric<TR> WithChildren<TR>(
    Expression<Func<T, IEnumerable<TR>>> field
  );

  /// <summary>
  /// Runs <paramref name="myAction"/> when the provided <paramref name="field"/> has been defined
  /// </summary>
  /// <param name="field">The field being checked</param>
  /// <param name="myAction">The action to run when the field is present</param>
  /// <typeparam name="TR">The field return type</typeparam>
  /// <returns><see cref="IColumnObjectGeneric{T}"/> for chaining</returns>
  IColumnObjectGeneric<T> WhenColumn<TR>(Expression<Func<T, TR>> field, Action myAction);
}
#pragma warning restore CA1040
