/*
 * Builds results and chains them. Select and SelectMany run the next step on a value and pass an
 * error on untouched (re-typed); Unwrap returns the value or throws with the errors; WhenFatal
 * hands the warnings, then the errors, of an error result to its handler.
 */
namespace Zalbelia.DataStructure;

public static class Result
{
    public static IResultMonad<T> Of<T>(T value) => new ResultSuccess<T>(value);

    public static IResultMonad<T> Warning<T>(T value, List<BaseMessage> warnings) => new ResultWarning<T>(value, warnings);

    /// <summary>
    /// A null warnings list becomes an empty one, so Warnings is never null on the result.
    /// </summary>
    public static IResultMonad<T> Fatal<T>(List<BaseMessage> errors, List<BaseMessage>? warnings = null) =>
        new ResultError<T>(errors, warnings ?? new(0));

    public static IResultMonad<T> Fatal<T>(string type, string message) => Fatal<T>([new BaseMessage(type, message)]);

    /// <summary>
    /// The single error has type NotFound and empty text, so Unwrap throws with "NotFound: NotFound
    /// ".
    /// </summary>
    public static IResultMonad<T> NotFound<T>() =>
        new ResultError<T>([new BaseMessage(nameof(ResultType.NotFound))], new(0), ResultType.NotFound);

    /// <summary>
    /// An error is re-typed to TR without running func, and a result that is neither a value nor an
    /// error throws UnknownTypeException.
    /// </summary>
    public static IResultMonad<TR> SelectMany<T, TR>(this IResultMonad<T> @this, Func<T, IResultMonad<TR>> func) =>
        @this switch
        {
            IResultValue<T> value => value.Handle(func),
            IResultError<T> error => error.To<TR>(),
            _ => throw new UnknownTypeException($"Unknown type of {@this.GetType()}")
        };

    /// <summary>
    /// The task is awaited before matching, and func runs only on a value.
    /// </summary>
    public static async Task<IResultMonad<TR>> SelectMany<T, TR>(this Task<IResultMonad<T>> @this,
        Func<T, Task<IResultMonad<TR>>> func) =>
        await @this switch
        {
            IResultValue<T> value => await value.Handle(func),
            IResultError<T> error => error.To<TR>(),
            var other => throw new UnknownTypeException($"Unknown type of {other.GetType()}")
        };

    public static IResultMonad<TR> Select<T, TR>(this IResultMonad<T> @this, Func<T, TR> func) =>
        @this.SelectMany(value => Of(func(value)));

    /// <summary>
    /// Lifts the result into a completed task to reuse the async SelectMany. func runs and is
    /// awaited only for a value, and its output is wrapped with Of while keeping any warnings of
    /// the source.
    /// </summary>
    public static Task<IResultMonad<TR>> Select<T, TR>(this IResultMonad<T> @this, Func<T, Task<TR>> func) =>
        Task.FromResult(@this).SelectMany(async value => Of(await func(value)));

    public static async Task<IResultMonad<TR>> Select<T, TR>(this Task<IResultMonad<T>> @this, Func<T, TR> func) =>
        (await @this).Select(func);

    /// <summary>
    /// For an error of type Error with messages (A, "x") and (B, "y"), the exception text is
    /// "Error: A x, B y", and warnings are left out.
    /// </summary>
    public static T Unwrap<T>(this IResultMonad<T> @this) => @this switch
    {
        IResultValue<T> value => value.Value,
        IResultError<T> error => throw new Exception(
            $"{error.Type}: {string.Join(", ", error.Errors.Select(e => $"{e.Type} {e.Message}"))}"),
        _ => throw new UnknownTypeException($"Unknown type of {@this.GetType()}")
    };

    public static async Task<T> Unwrap<T>(this Task<IResultMonad<T>> @this) => (await @this).Unwrap();

    /// <summary>
    /// The handler gets warnings first, then errors, and only for an error result; the same result
    /// is returned so chains continue.
    /// </summary>
    public static IResultMonad<T> WhenFatal<T>(this IResultMonad<T> @this, Action<List<BaseMessage>, List<BaseMessage>> handler)
    {
        if (@this is IResultError<T> error)
        {
            handler(error.Warnings, error.Errors);
        }

        return @this;
    }

    public static async Task<IResultMonad<T>> WhenFatal<T>(this Task<IResultMonad<T>> @this,
        Func<List<BaseMessage>, List<BaseMessage>, Task> handler)
    {
        var result = await @this;
        if (result is IResultError<T> error)
        {
            await handler(error.Warnings, error.Errors);
        }

        return result;
    }
}
