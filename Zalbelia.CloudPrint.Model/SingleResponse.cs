/*
 * Wraps one value of any type under the JSON key "value".
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class SingleResponse<T> {
    [JsonProperty("value")]
    public required T Value { get; set; }

    /// <summary>
    /// Builds the wrapper in one call; for example From(5) serializes as {"value":5}, and a null
    /// reference value is kept as null.
    /// </summary>
    public static SingleResponse<T> From(T value) {
        return new SingleResponse<T>() {
            Value = value
        };
    }
}
