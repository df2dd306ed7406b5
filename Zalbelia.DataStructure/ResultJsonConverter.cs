/*
 * The one JSON form of every result: {"type": ResultType as a number, "value": ..., "warnings":
 * [...], "errors": [...]}, each message as {"type", "message", "messageVariables"}. A success has
 * a value, a warning a value and warnings, every other type errors and warnings. Reading builds
 * the result class for the ResultType, typed by the generic argument of the requested type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalbelia.DataStructure;

public class ResultJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) =>
        objectType.GetInterfaces().Append(objectType)
            .Any(type => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IResultMonad<>));

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        var json = new JObject();
        if (value is not null)
        {
            var type = (ResultType)value.GetType().GetProperty(nameof(IResultMonad<object>.Type))!.GetValue(value)!;
            json["type"] = (int)type;
            foreach (var name in new[] { "Value", "Warnings", "Errors" })
            {
                var property = value.GetType().GetProperty(name);
                if (property is not null)
                {
                    var item = property.GetValue(value);
                    json[name.ToLowerInvariant()] = item is null ? JValue.CreateNull() : JToken.FromObject(item, serializer);
                }
            }
        }

        json.WriteTo(writer);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var json = JObject.Load(reader);
        var valueType = objectType.GetGenericArguments()[0];
        var type = (ResultType)(json["type"]?.Value<int>() ?? (int)ResultType.Error);
        var warnings = json["warnings"]?.ToObject<List<BaseMessage>>(serializer) ?? new List<BaseMessage>(0);
        var value = json["value"] is { Type: not JTokenType.Null } token ? token.ToObject(valueType, serializer) : null;

        return type switch
        {
            ResultType.Success => Activator.CreateInstance(typeof(ResultSuccess<>).MakeGenericType(valueType), value),
            ResultType.Warning => Activator.CreateInstance(typeof(ResultWarning<>).MakeGenericType(valueType), value, warnings),
            _ => Activator.CreateInstance(typeof(ResultError<>).MakeGenericType(valueType),
                json["errors"]?.ToObject<List<BaseMessage>>(serializer) ?? new List<BaseMessage>(0), warnings, type)
        };
    }
}
