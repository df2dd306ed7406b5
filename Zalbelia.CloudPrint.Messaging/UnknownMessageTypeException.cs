/*
 * Exception for a message body whose type number has no matching message class.
 */
namespace Zalbelia.CloudPrint.Messaging;

public class UnknownMessageTypeException : Exception
{
	public UnknownMessageTypeException(string msg) : base(msg)
	{
	}
}
