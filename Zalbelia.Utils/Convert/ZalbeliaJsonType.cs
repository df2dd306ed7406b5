/*
 * Serializes DateTime, DateOnly, dictionaries and hash sets into a tagged JSON object, and reads
 * that shape back into the requested type. WriteJson always emits an object with a fixed name
 * marker and a type tag, and WriteFieldType picks the tag and payload, handing maps to
 * WriteDictionary and sets to WriteHashSet; any other value is written by the serializer as the
 * payload. ReadJson chooses its reader from the target type alone, then scans the object's
 * properties until it reaches the value property. CanConvert
 * accepts every type, so the writer and reader must agree on this layout for every type the
 * converter is attached to.
 */
#nullable enable
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zalbelia.Utils.Convert;

public class ZalbeliaJsonType : JsonConverter
{
    /// <summary>
    /// Property names and type tags of the tagged object; ReadJson only looks for FIELD_VALUE and
    /// ignores the other properties, so renaming it stops existing output from being read.
    /// </summary>
    private const string FIELD_NAME = "name";
    private const string CUSTOM = "custom##";
    private const string FIELD_TYPE = "type";
    private const string FIELD_VALUE = "value";
    private const string MAP_TYPE = "Map";
    private const string DATE_TYPE = "IsoDate";
    private const string DATE_ONLY = nameof(DateOnly);
    private const string SET_TYPE = "Set";
    private const string NULL_TYPE = "Null";

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // The output shape is {name: CUSTOM, type: tag, value: payload}; the type property name is
        // written here, and WriteFieldType must write the tag next and then the value property.
        writer.WriteStartObject();
        writer.WritePropertyName(FIELD_NAME);
        writer.WriteValue(CUSTOM);
        writer.WritePropertyName(FIELD_TYPE);
        WriteFieldType(writer, value, serializer);
        writer.WriteEndObject();
    }

    private static void WriteFieldType(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteValue(NULL_TYPE);
            writer.WriteNull();
        }

        switch (value)
        {
            case DateTime date:
                writer.WriteValue(DATE_TYPE);
                writer.WritePropertyName(FIELD_VALUE);
                // Local and Unspecified times are converted to UTC through the local zone, so the
                // stored value is the UTC instant, not the original wall-clock reading.
                if (date.Kind == DateTimeKind.Utc)
                {
                    writer.WriteValue(date);
                }
                else
                {
                    writer.WriteValue(TimeZoneInfo.ConvertTimeToUtc(date, TimeZoneInfo.Local));
                }

                break;
            case DateOnly dateOnly:
                writer.WriteValue(DATE_ONLY);
                writer.WritePropertyName(FIELD_VALUE);
                // Written as a plain year-month-day string with no time or zone; ReadDateOnly
                // parses it back through ReadAsDateTime.
                writer.WriteValue(dateOnly.ToString("yyyy-MM-dd"));
                break;
            case System.Collections.IDictionary iDictionary:
                WriteDictionary(writer, serializer, iDictionary);
                break;
            default:
                
                var type = value?.GetType() is { IsGenericType: true } generic ? generic.GetGenericTypeDefinition() : null;
                writer.WriteValue(SET_TYPE);
                writer.WritePropertyName(FIELD_VALUE);
                if(type is not null && type.IsAssignableFrom(typeof(HashSet<>)))
                {
                    WriteHashSet(writer, value, serializer);
                }
                else
                {
                    serializer.Serialize(writer, value);
                }
                break;
        }
    }

    private static void WriteHashSet(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        // Null items become JSON null; the IsValueType test below checks the set's own runtime
        // type, so every non-null item takes the same branch.
        writer.WriteStartArray();
        foreach (var item in (value as System.Collections.IEnumerable)!)
        {
            if (item is null)
            {
                writer.WriteValue(item);
                continue;
            }

            if (value.GetType().IsValueType)
            {
                writer.WriteValue(item);
                continue;
            }

            serializer.Serialize(writer, item);
        }

        writer.WriteEndArray();
    }

    private static void WriteDictionary(JsonWriter writer, JsonSerializer serializer, System.Collections.IDictionary dictionary)
    {
        writer.WriteValue(MAP_TYPE);
        writer.WritePropertyName(FIELD_VALUE);

        // Each entry becomes a two-element array [key, value] inside the outer value array, so
        // keys are never turned into JSON property names; ReadInDictionary relies on exactly this
        // pair layout.
        writer.WriteStartArray();
        foreach (System.Collections.DictionaryEntry pair in dictionary)
        {
            writer.WriteStartArray();
            writer.WriteValue(pair.Key);
            if (pair.Value is null)
            {
                writer.WriteValue(pair.Value);
                writer.WriteEndArray();
                continue;
            }

            // Value types are written directly; reference types, strings included, go through the
            // serializer so that nested objects keep their usual JSON form.
            if (pair.Value.GetType().IsValueType)
            {
                writer.WriteValue(pair.Value);
                writer.WriteEndArray();
                continue;
            }

            serializer.Serialize(writer, pair.Value);
            writer.WriteEndArray();
        }

        writer.WriteEndArray();
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue,
        JsonSerializer serializer)
    {
        object? value = null;

        // DateTime and DateOnly targets accept only the tagged object; any other token, such as a
        // bare string or null, yields null without the reader being advanced.
        if (objectType == typeof(DateTime) || objectType == typeof(DateTime?))
        {
            if (reader.TokenType == JsonToken.StartObject)
            {
                return ReadDateTime(reader, value);
            }

            return value;
        }

        if (objectType == typeof(DateOnly) || objectType == typeof(DateOnly?))
        {
            if (reader.TokenType == JsonToken.StartObject)
            {
                return ReadDateOnly(reader, value);
            }

            return value;
        }

        // Any IDictionary target, generic or not, comes here, and ReadInDictionary throws for a
        // type that does not have exactly two generic arguments.
        if (objectType.IsAssignableTo(typeof(System.Collections.IDictionary)))
        {
            return ReadInDictionary(reader, objectType, serializer);
        }

        // Sets and every other type: on the value property the reader steps onto the payload and the
        // serializer builds objectType from it; the loop then continues until the object's EndObject.
        if (reader.TokenType == JsonToken.StartObject)
        {
            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    if ((string)reader.Value! == FIELD_VALUE)
                    {
                        reader.Read();
                        value = serializer.Deserialize(reader, objectType);
                    }
                }
            }
        }

        return value;
    }

    private static object? ReadInDictionary(JsonReader reader, Type objectType, JsonSerializer serializer)
    {
        // The generic arguments give the types that keys and values are read back as.
        var types = objectType.GenericTypeArguments;
        if (types.Length != 2)
        {
            throw new JsonReaderException();
        }

        var type = types[1];
        // The map is created with its parameterless constructor before any token is read, so input
        // that is not a tagged object returns an empty map rather than null.
        var map = (System.Collections.IDictionary)Activator.CreateInstance(objectType)!;
        if (reader.TokenType == JsonToken.StartObject)
        {
            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    if ((string)reader.Value! == FIELD_VALUE)
                    {
                        reader.Read();
                        if (reader.TokenType == JsonToken.StartArray)
                        {
                            // Each pass consumes one [key, value] pair: the Read in the condition
                            // lands on the pair's StartArray, the next Read on the key, and the
                            // one after on the value.
                            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                            {
                                reader.Read();
                                var key = serializer.Deserialize(reader, types[0])!;
                                reader.Read();
                                map.Add(key, serializer.Deserialize(reader, type));

                                // Skips to the pair's closing bracket so that the outer loop's
                                // Read starts at the next pair; any extra elements after the value
                                // are dropped.
                                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        return map;
    }

    private static object? ReadDateTime(JsonReader reader, object? value)
    {
        while (reader.Read() && reader.TokenType != JsonToken.EndObject)
        {
            if (reader.TokenType == JsonToken.PropertyName)
            {
                if ((string)reader.Value! == FIELD_VALUE)
                {
                    // ReadAsDateTime moves onto the value token and parses it, so the next Read in
                    // the loop moves past it.
                    value = reader.ReadAsDateTime();
                }
            }
        }

        return value;
    }

    private static object? ReadDateOnly(JsonReader reader, object? value)
    {
        while (reader.Read() && reader.TokenType != JsonToken.EndObject)
        {
            if (reader.TokenType == JsonToken.PropertyName)
            {
                if ((string)reader.Value! == FIELD_VALUE)
                {
                    // The text is parsed as a DateTime and only its year, month and day are kept;
                    // a null token leaves the result null.
                    var dt = reader.ReadAsDateTime();
                    if (dt.HasValue)
                    {
                        value = new DateOnly(dt.Value.Year, dt.Value.Month, dt.Value.Day);
                    }
                }
            }
        }

        return value;
    }


    /// <summary>
    /// Returns true for every type, so wherever the converter is registered, every value it meets
    /// goes through WriteJson and ReadJson.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return true;
    }
}
