/*
 * Results of Action calls: either ignored, or a value wrapped in ActionResultValue and read
 * through Result.
 */
namespace Zalbelia.DataStructure.StateMachine;

public class ActionResultIgnored<TResult> : IActionResultIgnored<TResult>;

public interface IActionResultValue<out TResult> : IActionResult<TResult>
{
    TResult Result { get; }
}

public class ActionResultValue<TResult>(TResult result) : IActionResultValue<TResult>
{
    public TResult Result { get; } = result;
}

public interface IActionResult<out TResult>;

public interface IActionResultIgnored<out TResult> : IActionResult<TResult>;
