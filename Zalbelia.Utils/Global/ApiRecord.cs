/*
 * Wraps a typed data payload with an identifier and a model-type string.
 */
namespace Zalbelia.Utils.Global;

public class ApiRecord<T>
{
    public string Id { get; set; }

    public string ModelType { get; set; }

    public T Data { get; set; }
}
