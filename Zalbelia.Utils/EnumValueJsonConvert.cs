/*
 * Newtonsoft converter that writes enum values as their EnumValueLookup string and reads them
 * back, falling back to the existing value instead of throwing.
 */
using Newtonsoft.Json;

namespace Zalbelia.Utils;

public class EnumValueJsonConvert<T> : JsonConverter<T>
    where T : struct, Enum
{
    /// <summary>
    /// Built once per enum type and shared by every converter instance for that type.
    /// </summary>
    private static readonly EnumValueLookup<T> Lookup = EnumValueLookup<T>.Create();

    public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
    {
        if (Lookup.TryGet(value, out var s))
        {
            writer.WriteValue(s);
        }
        else
        {
            // Values with no entry, such as an undefined number cast to T, are written as JSON
            // null.
            writer.WriteNull();
        }
    }

    public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // Numbers, nulls and other token kinds never match; string lookup ignores case.
        if (reader.TokenType == JsonToken.String)
        {
            var readString = (string)reader.Value!;
            if (string.IsNullOrWhiteSpace(readString))
            {
                return existingValue;
            }

            if (Lookup.TryGet(readString, out var enumValue))
            {
                return enumValue;
            }
        }

        // I left this as always return even for not well formed
        return existingValue;
    }
}
