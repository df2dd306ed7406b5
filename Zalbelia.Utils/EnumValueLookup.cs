/*
 * Two-way map between enum values and strings, built once by reflection. Each named value maps to
 * its EnumValueAttribute text if it has one, otherwise to its field name. The reverse map matches
 * strings ignoring case.
 */
using System.Reflection;

namespace Zalbelia.Utils;

public class EnumValueLookup<T>
    where T : struct, Enum
{
    private readonly Dictionary<T, string> toString;
    private readonly Dictionary<string, T> toEnum;

    private EnumValueLookup(Dictionary<T, string> toString, Dictionary<string, T> toEnum)
    {
        this.toString = toString;
        this.toEnum = toEnum;
    }

    public static EnumValueLookup<T> Create()
    {
        var type = typeof(T);
        var toString = new Dictionary<T, string>();
        // Because keys ignore case, "Active" and "ACTIVE" resolve to the same value. If two texts
        // differ only in case, the later field overwrites the earlier.
        var toEnum = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        foreach (var value in Enum.GetValues<T>())
        {
            // Enum.GetName gives null for a value with no named field, and such a value is
            // skipped.
            var property = Enum.GetName(value);
            if (property == null)
                continue;
            var memInfo = type.GetMember(property).FirstOrDefault();
            if (memInfo == null)
                continue;

            var attribute = memInfo.GetCustomAttributes(typeof(EnumValueAttribute), true).Cast<EnumValueAttribute>().FirstOrDefault();
            if (attribute == null)
            {
                toString[value] = property;
                toEnum[property] = value;
            }
            else
            {
                toString[value] = attribute.Values;
                toEnum[attribute.Values] = value;
            }
        }

        return new EnumValueLookup<T>(toString, toEnum);
    }

    /// <summary>
    /// Returns false and default(T) for a string with no mapping.
    /// </summary>
    public bool TryGet(string value, out T enumValue) => toEnum.TryGetValue(value, out enumValue);

    public bool TryGet(T enumValue, out string value) => toString.TryGetValue(enumValue, out value);
}
