/*
 * Names the kinds of request that the local registration listener tells apart and dispatches on.
 */
namespace Zalbelia.CloudPrint.Api;

public enum ParseRegisterUriType
{
    Register,
    Reinstall,
    AcrobatLocation,
    CheckAcrobatLocation,
    Unknown,
    Heartbeat
}
