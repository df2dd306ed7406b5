/*
 * The message every result and conflict carries: a type token, a text and named variables. Two
 * messages are equal when all three match, so Union drops a message built twice from one source.
 */
using Newtonsoft.Json;

namespace Zalbelia.DataStructure;

public class BaseMessage : IBaseMessage
{
    public BaseMessage(string type) : this(type, string.Empty)
    {
    }

    [JsonConstructor]
    public BaseMessage(string type, string message, Dictionary<string, object>? messageVariables = null)
    {
        Type = type;
        Message = message ?? string.Empty;
        MessageVariables = messageVariables ?? new(0);
    }

    [JsonProperty("type")]
    public string Type { get; }

    [JsonProperty("message")]
    public string Message { get; }

    [JsonProperty("messageVariables")]
    public Dictionary<string, object> MessageVariables { get; }

    public override bool Equals(object? obj) =>
        obj is BaseMessage other && Type == other.Type && Message == other.Message &&
        MessageVariables.Count == other.MessageVariables.Count && !MessageVariables.Except(other.MessageVariables).Any();

    public override int GetHashCode() => HashCode.Combine(Type, Message);
}
