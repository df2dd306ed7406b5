/*
 * Exception thrown when a register URI cannot be parsed; it carries the URI text.
 */
namespace Zalbelia.CloudPrint.Api;

public class InvalidRegisterUriException : Exception
{
    public InvalidRegisterUriException(string msg) : base(msg) { }
}
