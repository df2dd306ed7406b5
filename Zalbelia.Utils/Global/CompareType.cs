namespace Zalbelia.Utils.Global;

/// <summary>
/// Static methods containing compare types for roughly simulating SQL statements
/// </summary>
public static class CompareType
{
  /// <summary>
  /// The == operator, not usually used because it is the default, but provided for clarity
  /// </summary>
  public const string DOUBLE_EQUALS = "==";

  /// <summary>
  /// The single = (equals) sql compare, equal to <see cref="DOUBLE_EQUALS"/>
  /// </summary>
  public const string SINGLE_EQUALS = "=";

  /// <summary>
  /// The != sql compare, not equals
  /// </summary>
  public const string NOT_EQUALS = "!=";

  /// <summary>
  /// The &lt;&gt; sql compare, actually the original sql not equals, equal to <see cref="NOT_EQUALS"/>
  /// </summary>
  public const string NOT_EQUALS_ALT = "<>";

  /// <summary>
  /// The &gt; sql compare, greater than
  /// </summary>
  public const string GREATER_THAN = ">";

  /// <summary>
  /// The &lt; sql compare, less than
  /// </summary>
  public const string LESS_THAN = "<";

  /// <summary>
  /// The &gt;= sql compare, greater than or equal to
  /// </summary>
  public const string GREATER_OR_EQUAL = ">=";

  /// <summary>
  /// The &lt;= sql compare, less than or equal to
  /// </summary>
  public const string LESS_OR_EQUAL = "<=";

  /// <summary>
  /// The IN sql compare, used primarily for arrays, array based
  /// </summary>
  public const string IN_ARRAY = "IN";
  /// <summary>
  /// The NOT IN sql compare, used primarily for arrays, array based
  /// </summary>
  public const string NOT_IN_ARRAY = "NOT IN";

  /// <summary>
  /// The LIKE sql compare, used as a contains, contains/full match based
  /// </summary>
  public const string CONTAINS = "LIKE";
  /// <summary>
  /// The !LIKE sql compare, used as a doesn't contain, contains/full match based
  /// </summary>
  public const string DOESNT_CONTAIN = "!LIKE";

  /// <summary>
  /// The RLIKE sql compare, used for starts with
  /// </summary>
  public const string STARTS_WITH = "RLIKE";
  /// <summary>
  /// The !RLIKE sql compare, used for does not start with
  /// </summary>
  public const string DOESNT_START_WITH = "!RLIKE";

  /// <summary>
  /// The LLIKE sql compare, used for ends with
  /// </summary>
  public const string ENDS_WITH = "LLIKE";
  /// <summary>
  /// The !LLIKE sql compare, used for does not end with
  /// </summary>
  public const string DOESNT_END_WITH = "!LLIKE";

  /// <summary>
  /// The ISNULL sql compare, used for checking nullability
  /// </summary>
  public const string IS_NULL = "ISNULL";
  /// <summary>
  /// The NOTNULL sql compare, used for checking nullability
  /// </summary>
  public const string IS_NOT_NULL = "NOTNULL";

  /// <summary>
  /// The AND compare, group based
  /// </summary>
  public const string AND = "AND";

  /// <summary>
  /// The OR compare, group based
  /// </summary>
  public const string OR = "OR";

  /// <summary>
  /// The YESTERDAY compare, used primarily for dates
  /// </summary>
  public const string YESTERDAY = "YESTERDAY";
  /// <summary>
  /// The TODAY compare, used primarily for dates
  /// </summary>
  public const string TODAY = "TODAY";
  /// <summary>
  /// The TOMORROW compare, used primarily for dates
  /// </summary>
  public const string TOMORROW = "TOMORROW";

  /// <summary>
  /// The WEEK_TO_DATE compare, used primarily for dates
  /// </summary>
  public const string WEEK_TO_DATE = "WEEK_TO_DATE";
  /// <summary>
  /// The MONTH_TO_DATE compare, used primarily for dates
  /// </summary>
  public const string MONTH_TO_DATE = "MONTH_TO_DATE";

  /// <summary>
  /// The NEXT_WEEK compare, used primarily for dates based on a week
  /// </summary>
  public const string NEXT_WEEK = "NEXT_WEEK";
  /// <summary>
  /// The LAST_WEEK compare, used primarily for dates based on a week
  /// </summary>
  public const string LAST_WEEK = "LAST_WEEK";
  /// <summary>
  /// The THIS_WEEK compare, used primarily for dates based on a week
  /// </summary>
  public const string THIS_WEEK = "THIS_WEEK";

  /// <summary>
  /// The NEXT_MONTH compare, used primarily for dates based on a month
  /// </summary>
  public const string NEXT_MONTH = "NEXT_MONTH";
  /// <summary>
  /// The LAST_MONTH compare, used primarily for dates based on a month
  /// </summary>
  public const string LAST_MONTH = "LAST_MONTH";
  /// <summary>
  /// The THIS_MONTH compare, used primarily for dates based on a month
  /// </summary>
  public const string THIS_MONTH = "THIS_MONTH";

  /// <summary>
  /// The PAST compare, used primarily for dates
  /// </summary>
  public const string PAST = "PAST";
  /// <summary>
  /// The FUTURE compare, used primarily for dates
  /// </summary>
  public const string FUTURE = "FUTURE";

  /// <summary>
  /// The NEXT_7_DAYS compare, used primarily for dates
  /// </summary>
  public const string NEXT_7DAYS = "NEXT_7_DAYS";
  /// <summary>
  /// The LAST_7_DAYS compare, used primarily for dates
  /// </summary>
  public const string LAST_7DAYS = "LAST_7_DAYS";

  /// <summary>
  /// The NEXT_30_DAYS compare, used primarily for dates, not very common, mimics a "this month"
  /// </summary>
  public const string NEXT_30DAYS = "NEXT_30_DAYS";
  /// <summary>
  /// The LAST_30_DAYS compare used primarily for dates, not very common, mimics a "this month"
  /// </summary>
  public const string LAST_30DAYS = "LAST_30_DAYS";

  /// <summary>
  /// The LAST_365_DAYS compare used primarily for dates, is not very common, mimics a "this year"
  /// </summary>
  public const string LAST_365DAYS = "LAST_365_DAYS";

  /// <summary>
  /// The DATE_EQUAL compare used primarily for dates, must be passed dates outside expression to use
  /// </summary>
  public const string DATE_EQUAL = "DATE_EQUAL";

  /// <summary>
  /// USed for dates, a custom compare that must be passed in dates outside expression
  /// </summary>
  public const string BEFORE_X_DAYS = "BEFORE_X_DAYS";

  /// <summary>
  /// USed for dates, a custom compare that must be passed in dates outside expression
  /// </summary>
  public const string AFTER_X_DAYS = "AFTER_X_DAYS";

  /// <summary>
  /// The SUBSET compare used primarily for numbers and ranges. If the other number is a superset of the current number.
  /// Using this way could have the UI not honor the compare type correctly due to the fact most ranges are partial and not completely
  /// overcoming the number in question.
  /// </summary>
  public const string SUBSET = "SUBSET";

  /// <summary>
  /// The RANGE_INTERSECT compare used primarily for dates. A way to set a goal that it must include sometime in the current x period. No need for new values, this
  /// filter is fetched ont he UI side.
  /// </summary>
  public const string RANGE_INTERSECT = "RANGE_INTERSECT";
}
