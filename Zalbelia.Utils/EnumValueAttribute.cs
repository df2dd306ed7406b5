/*
 * Marks an enum field with the string that EnumValueLookup uses for it in place of its name.
 */
namespace Zalbelia.Utils;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class EnumValueAttribute : Attribute
{
    public string Values { get; }

    public EnumValueAttribute(string value)
    {
        Values = value;
    }
}
