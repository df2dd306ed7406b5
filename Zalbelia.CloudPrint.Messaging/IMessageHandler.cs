/*
 * Contract that lets the router register a handler under the message type the handler declares.
 */
using Zalbelia.CloudPrint.Model.Messaging;

namespace Zalbelia.CloudPrint.Messaging;

public interface IMessageHandler<TMessage> where TMessage : IPrintCloudMessage
{
	public MessageType MessageType { get; }

	public Task Handle(TMessage message);
}
