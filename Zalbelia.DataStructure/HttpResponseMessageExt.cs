/*
 * Turns an HTTP response into a result object by parsing its JSON body, falling back to a fatal
 * result for unexpected statuses whose body cannot be parsed.
 */
using System.Net;
using Newtonsoft.Json;

namespace Zalbelia.DataStructure;

public static class HttpResponseMessageExt {
    public static async Task<IResultMonad<T>> ResultMonad<T>(this HttpResponseMessage result) {
        switch (result.StatusCode) {
            case HttpStatusCode.OK:
            case HttpStatusCode.Created: {
                // Only 200 and 201 take this path; read or parse errors here propagate to the
                // caller.
                return JsonConvert.DeserializeObject<IResultMonad<T>>(await result.Content.ReadAsStringAsync())!;
            }
            default: {
                try {
                    var stringContent = await result.Content.ReadAsStringAsync();
                    var serialized =
                        JsonConvert.DeserializeObject<IResultMonad<T>>(stringContent);

                    // A body of JSON null yields null, so a fatal result is built with a code such
                    // as UnexpectedError#NotFound for 404, with the raw body attached.
                    return serialized ??
                           Zalbelia.DataStructure.Result.Fatal<T>(new List<BaseMessage>
                               { new BaseMessage($"UnexpectedError#{result.StatusCode}", stringContent) });
                } catch (Exception) {
                    return Zalbelia.DataStructure.Result.Fatal<T>(new List<BaseMessage>
                        { new BaseMessage($"UnexpectedError#{result.StatusCode}") });
                }
            }
        }
    }
}
