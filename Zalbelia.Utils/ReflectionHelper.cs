/*
 * Reflection and expression-tree helpers. They classify types (nullable, expandable class,
 * read-only list, generic arguments), find settable properties, scan loaded assemblies for
 * attributed types, compile a setter from a property lambda, and turn member chains into dotted
 * paths. GetAllSettableFieldsPath combines PotentialChildren and GetSettableProperties to list
 * every leaf property path of a type, descending into nested classes.
 */
using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Reflection;

namespace Zalbelia.Utils;

public static class ReflectionHelper
{
    public static bool IsNullable(this Type type)
    {
        // Reference types and Nullable<T> give true: int gives false, while int? and string give
        // true.
        return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
    }

    public static Type HandleNullableType(this Type type)
    {
        return type;
    }

    public static bool PotentialChildren(this Type type)
    {
        // True for class types other than string that don't implement IEnumerable. A plain class
        // is descended into, while List<int>, arrays and string are leaves; structs are never
        // expanded.
        return type.IsClass
            && !type.IsPrimitive
            && type.IsAssignableTo(typeof(System.Collections.IEnumerable)) == false
            && type != typeof(string)
            && type != typeof(DateTime);
    }

    public static bool IsPropertySettable(this PropertyInfo propertyInfo)
    {
        // SetMethod also returns non-public and init accessors, so a property with a private set
        // counts as settable.
        return propertyInfo.MemberType == MemberTypes.Property && propertyInfo.SetMethod != null;
    }

    public static IReadOnlyList<PropertyInfo> GetSettableProperties(this Type type)
    {
        return type.GetProperties().Where(IsPropertySettable).ToList();
    }

    public static IEnumerable<Type> GetTypeForAttribute(Type attribute, string thisNameSpace)
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (var assembly in assemblies)
        {
            var types = assembly.GetTypes();
            foreach (var type in types)
            {
                // The namespace must start with ZALBELIA in any case and also with thisNameSpace,
                // the latter compared case-sensitively. Results are produced lazily as the caller
                // enumerates.
                if (type.Namespace?.ToUpper().StartsWith("ZALBELIA") != true)
                    continue;
                if (type.Namespace?.StartsWith(thisNameSpace) == true && type.GetCustomAttributes(attribute).Any())
                {
                    yield return type;
                }
            }
        }
    }

    public static bool IsReadonlyList(this Type type)
    {
        // Matches by interface full-name prefix, so List<int> and int[] qualify. A type that is
        // itself IReadOnlyList<T> does not, since GetInterfaces lists only the interfaces it
        // inherits.
        return type.GetInterfaces().Any(i => i?.FullName?.StartsWith("System.Collections.Generic.IReadOnlyList") == true);
    }

    public static bool TryGetGenericFirst(this Type type, out Type parameter)
    {
        return type.TryGetGenericType(0, out parameter);
    }

    /// <summary>
    /// Example: Dictionary&lt;string,int&gt; with pos 1 gives int. Pos 2, or any non-generic type,
    /// returns false with parameter set to null.
    /// </summary>
    public static bool TryGetGenericType(this Type type, int pos, out Type parameter)
    {
        if (type.IsGenericType)
        {
            var genericArguments = type.GetGenericArguments();
            if (genericArguments.Length > pos)
            {
                parameter = genericArguments[pos];
                return true;
            }

            parameter = null!;
            return false;
        }

        parameter = null!;
        return false;
    }

    /// <summary>
    /// x =&gt; x.Name compiles to (p, v) =&gt; p.Name = v. A field member throws "Must be a
    /// property expression". A body such as x =&gt; (object)x.Id is a conversion rather than a
    /// member, so it throws too. For x =&gt; x.A.B, building the assignment throws because B is
    /// looked up against T.
    /// </summary>
    public static Action<T, TR> ToSetter<T, TR>(this Expression<Func<T, TR>> func)
    {
        if (func.Body is MemberExpression body)
        {
            if (body.Member is PropertyInfo property)
            {
                var instanceParameter = Expression.Parameter(typeof(T), "p");
                var valueParameter = Expression.Parameter(typeof(TR), "v");
                var lambda = Expression.Lambda<Action<T, TR>>(Expression.Assign(Expression.Property(instanceParameter, property), valueParameter), instanceParameter, valueParameter);
                return lambda.Compile();
            }

            throw new ArgumentException("Must be a property expression", nameof(func));
        }

        throw new ArgumentException($"The from expression is not a member expression");
    }

    /// <summary>
    /// Joins GetPathArray with dots, so x =&gt; x.A.B gives "A.B".
    /// </summary>
    public static string GetFieldPathString<T, TR>(this Expression<Func<T, TR>> func)
    {
        if (func.Body is MemberExpression body)
            return body.GetFieldPathString();
        throw new ArgumentException("The expression must be a member expression.");
    }

    public static string GetFieldPathString(this MemberExpression memberExpression)
    {
        var arr = memberExpression.GetPathArray();
        return string.Join('.', arr);
    }

    public static IReadOnlyList<string> GetPathArray<T, TR>(this Expression<Func<T, TR>> func)
    {
        if (func.Body is MemberExpression body)
            return body.GetPathArray();
        throw new ArgumentException("The expression must be a member expression.");
    }

    /// <summary>
    /// Walks from the outermost member inward and then reverses: x =&gt; x.A.B.C collects C, B, A
    /// and returns [A, B, C]. The walk stops at the first link that is not a member, so x =&gt;
    /// x.A.ToString().Length yields only [Length].
    /// </summary>
    public static IReadOnlyList<string> GetPathArray(this MemberExpression memberExpression)
    {
        var arr = new List<string>(1);

        while (memberExpression is not null)
        {
            arr.Add(memberExpression.Member.Name);

            memberExpression = memberExpression.Expression as MemberExpression;
        }

        arr.Reverse();

        return arr;
    }

    public static IReadOnlyList<string> GetAllSettableFieldsPath<T>()
    {
        var type = typeof(T);

        var properties = new List<string>(8);
        // The root type starts in the expanding set, so a property whose type is T itself is
        // listed as a leaf.
        GetAllSettableFieldsRec("", type, properties, [type]);
        return properties;
    }

    /// <summary>
    /// A property whose type is already being expanded on this path is listed as a field, so a
    /// class that refers to itself, directly or through others, ends the descent there.
    /// </summary>
    private static void GetAllSettableFieldsRec(string path, Type type, List<string> properties, ImmutableHashSet<Type> expanding)
    {
        // Example: Order {Id, Buyer: Customer} with Customer {Name, Last: Order} gives Id,
        // Buyer.Name and Buyer.Last.
        foreach (var prop in type.GetSettableProperties())
        {
            if (prop.PropertyType.PotentialChildren() && !expanding.Contains(prop.PropertyType))
            {
                GetAllSettableFieldsRec($"{path}{prop.Name}.", prop.PropertyType, properties, expanding.Add(prop.PropertyType));
            }
            else
            {
                properties.Add($"{path}{prop.Name}");
            }
        }
    }
}
