/*
 * The state and event markers that ExpiringValue dispatches on.
 */
namespace Zalbelia.DataStructure;

public partial class ExpiringValue<T>
{
    private interface IState;

    private interface IEvent;
}
