/*
 * The results behind the interfaces: a success holding a value, a warning holding a value and
 * its warnings, and an error holding errors and warnings under its ResultType (Error, NotFound,
 * ...). Handle runs the next step on the value; a warning adds its warnings to whatever that step
 * returns.
 */
namespace Zalbelia.DataStructure;

public interface IResultSuccess<out T> : IResultValue<T>;

public interface IResultWarning<out T> : IResultValue<T>, IResultHasWarning<T>;

public class ResultSuccess<T>(T value) : IResultSuccess<T>
{
    public ResultType Type => ResultType.Success;
    public T Value { get; } = value;

    public IResultMonad<TR> Handle<TR>(Func<T, IResultMonad<TR>> func) => func(Value);

    public IResultMonad<TR> Handle<TR>(Func<T, TR> func) => Result.Of(func(Value));

    public async Task<IResultMonad<TR>> Handle<TR>(Func<T, Task<TR>> func) => Result.Of(await func(Value));

    public Task<IResultMonad<TR>> Handle<TR>(Func<T, Task<IResultMonad<TR>>> func) => func(Value);
}

public class ResultWarning<T>(T value, List<BaseMessage> warnings) : IResultWarning<T>
{
    public ResultType Type => ResultType.Warning;
    public T Value { get; } = value;
    public List<BaseMessage> Warnings { get; } = warnings ?? new(0);

    public IResultMonad<TR> Handle<TR>(Func<T, IResultMonad<TR>> func) => AddWarnings(func(Value));

    public IResultMonad<TR> Handle<TR>(Func<T, TR> func) => Result.Warning(func(Value), Warnings);

    public async Task<IResultMonad<TR>> Handle<TR>(Func<T, Task<TR>> func) => Result.Warning(await func(Value), Warnings);

    public async Task<IResultMonad<TR>> Handle<TR>(Func<T, Task<IResultMonad<TR>>> func) => AddWarnings(await func(Value));

    private IResultMonad<TR> AddWarnings<TR>(IResultMonad<TR> result) => result switch
    {
        IResultError<TR> error => new ResultError<TR>(error.Errors, Warnings.SafeCombine(error.Warnings).ToList(), error.Type),
        IResultWarning<TR> warning => Result.Warning(warning.Value, Warnings.SafeCombine(warning.Warnings).ToList()),
        IResultValue<TR> success => Result.Warning(success.Value, Warnings),
        _ => throw new UnknownTypeException($"Unknown type of {result.GetType()}")
    };
}

public class ResultError<T>(List<BaseMessage> errors, List<BaseMessage> warnings, ResultType type = ResultType.Error)
    : IResultError<T>
{
    public ResultType Type { get; } = type;
    public List<BaseMessage> Errors { get; } = errors ?? new(0);
    public List<BaseMessage> Warnings { get; } = warnings ?? new(0);

    public IResultError<TNew> To<TNew>() => new ResultError<TNew>(Errors, Warnings, Type);
}
