/*
 * Tests the Result type. Select and SelectMany run their function only on a value, and they carry
 * warnings and errors forward. Unwrap throws on anything but a value, and WhenFatal runs its
 * callback only on a fatal result. ResultMonad reads a result back from an HTTP response, and an
 * error status whose body holds no result becomes a fatal result.
 */
using System.Net;
using Newtonsoft.Json;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Tests;

public class ResultTests
{
    private static readonly BaseMessage Careful = new("Careful", "look twice");
    /// <summary>
    /// Broken carries a message variable, so the JSON round trip can check that variables survive.
    /// </summary>
    private static readonly BaseMessage Broken = new("Broken", "it broke", new() { ["field"] = "name" });

    [Fact]
    public async Task SelectAndSelectManyRunOnValuesAndPassErrorsOn()
    {
        Assert.Equal(4, Result.Of(2).Select(v => v * 2).Unwrap());
        // A warning fed into a function that returns another warning gives the new value, 2 + 1 =
        // 3, with both warnings in order.
        var warning = Assert.IsAssignableFrom<IResultWarning<int>>(Result.Warning(2, [Careful]).SelectMany(v => Result.Warning(v + 1, [Broken])));
        Assert.Equal(3, warning.Value);
        Assert.Equal([Careful, Broken], warning.Warnings);
        // On a fatal result the function never runs; errors and warnings pass on unchanged while
        // the value type becomes string.
        var error = Assert.IsAssignableFrom<IResultError<string>>(Result.Fatal<int>([Broken], [Careful]).Select(v => v.ToString()));
        Assert.Equal([Broken], error.Errors);
        Assert.Equal([Careful], error.Warnings);
        // NotFound stays NotFound through SelectMany.
        Assert.Equal(ResultType.NotFound, Result.NotFound<int>().SelectMany(v => Result.Of(v)).Type);
        // A fatal result from a later step keeps the warning gathered before it.
        var fromWarning = Assert.IsAssignableFrom<IResultError<int>>(Result.Warning(1, [Careful]).SelectMany(_ => Result.Fatal<int>([Broken])));
        Assert.Equal([Careful], fromWarning.Warnings);
        // The Task overloads chain the same way: 3 doubled is 6, then formatted as "6".
        Assert.Equal("6", await Task.FromResult(Result.Of(3)).SelectMany(async v => Result.Of(await Task.FromResult(v * 2)))
            .Select(v => v.ToString()).Unwrap());
        Assert.Equal(3, (await Result.Of(2).Select(v => Task.FromResult(v + 1))).Unwrap());
    }

    [Fact]
    public async Task UnwrapThrowsAndWhenFatalHandsWarningsThenErrors()
    {
        // Unwrap on a fatal result throws with each error's type and text in the message.
        Assert.Contains("Broken it broke", Assert.Throws<Exception>(() => Result.Fatal<int>([Broken]).Unwrap()).Message);
        await Assert.ThrowsAsync<Exception>(() => Task.FromResult(Result.NotFound<int>()).Unwrap());

        var seen = new List<(List<BaseMessage>, List<BaseMessage>)>();
        // Of(1) is not fatal, so its callback never runs and seen gets only two entries.
        Result.Of(1).WhenFatal((warnings, errors) => seen.Add((warnings, errors)));
        Result.Fatal<int>([Broken], [Careful]).WhenFatal((warnings, errors) => seen.Add((warnings, errors)));
        // Fatal with a type and a text builds a single error, checked below as seen[1].
        await Task.FromResult(Result.Fatal<int>("Type", "text")).WhenFatal((warnings, errors) =>
        {
            seen.Add((warnings, errors));
            return Task.CompletedTask;
        });

        Assert.Equal(2, seen.Count);
        Assert.Equal([Careful], seen[0].Item1);
        Assert.Equal([Broken], seen[0].Item2);
        Assert.Equal(new BaseMessage("Type", "text"), Assert.Single(seen[1].Item2));
    }

    /// <summary>
    /// Wraps the body in a response with the given status and reads a result of T from it.
    /// </summary>
    private static Task<IResultMonad<T>> Read<T>(HttpStatusCode status, string body) =>
        new HttpResponseMessage(status) { Content = new StringContent(body) }.ResultMonad<T>();

    [Fact]
    public async Task ResultsRoundTripThroughTheirJsonForm()
    {
        // Each result is serialized to JSON and read back under a matching status.
        var success = await Read<List<int>>(HttpStatusCode.OK, JsonConvert.SerializeObject(Result.Of(new List<int> { 1, 2 })));
        Assert.Equal([1, 2], success.Unwrap());
        var warning = Assert.IsAssignableFrom<IResultWarning<string>>(
            await Read<string>(HttpStatusCode.Created, JsonConvert.SerializeObject(Result.Warning("v", [Careful]))));
        Assert.Equal(("v", Careful), (warning.Value, warning.Warnings.Single()));
        var notFound = Assert.IsAssignableFrom<IResultError<int>>(
            await Read<int>(HttpStatusCode.NotFound, JsonConvert.SerializeObject(Result.Fatal<int>([Broken]))));
        Assert.Equal(Broken, notFound.Errors.Single());
        Assert.Equal("name", notFound.Errors[0].MessageVariables["field"]);
    }

    [Fact]
    public async Task UnreadableErrorStatusesBecomeFatalResults()
    {
        // A 500 with an HTML body becomes one error whose type joins UnexpectedError and the
        // status name with #.
        var plain = Assert.IsAssignableFrom<IResultError<int>>(await Read<int>(HttpStatusCode.InternalServerError, "<html>down</html>"));
        Assert.Equal("UnexpectedError#InternalServerError", plain.Errors.Single().Type);
        // A body of "null" gives the same kind of error, with the body "null" kept as its message.
        var empty = Assert.IsAssignableFrom<IResultError<int>>(await Read<int>(HttpStatusCode.BadGateway, "null"));
        Assert.Equal(("UnexpectedError#BadGateway", "null"), (empty.Errors[0].Type, empty.Errors[0].Message));
    }
}
