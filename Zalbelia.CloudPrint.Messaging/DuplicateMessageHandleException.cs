/*
 * Exception raised when a handler is registered for a message type that already has one; it
 * carries that type.
 */
using Zalbelia.CloudPrint.Model.Messaging;

namespace Zalbelia.CloudPrint.Messaging;

public class DuplicateMessageHandleException : Exception
{
	public MessageType MessageType { get; }

	public DuplicateMessageHandleException(MessageType messageType, string msg) : base(msg)
	{
		MessageType = messageType;
	}
}
