/*
 * Dispatches messages to handlers registered per message type. Each handler is wrapped in a
 * Runner<T> so that handlers for different message classes share one dictionary. Route looks a
 * handler up by the message's MessageType and casts the message to that handler's class. Handlers
 * must be registered before routing, and a message with no handler is dropped without error.
 */
using System.Collections.Concurrent;
using Zalbelia.CloudPrint.Model.Messaging;

namespace Zalbelia.CloudPrint.Messaging;

public class MessageRouter
{
	private readonly ConcurrentDictionary<MessageType, IRunner> messageHandlers =
		new ConcurrentDictionary<MessageType, IRunner>(2, 10);

	private interface IRunner
	{
		public Task Run(IPrintCloudMessage message);
	}

	private class Runner<T> : IRunner
		where T : IPrintCloudMessage
	{
		private readonly Func<T, Task> func;

		public Runner(Func<T, Task> func)
		{
			this.func = func;
		}

		/// <summary>
		/// Throws InvalidCastException if a message's type is registered to a handler for a
		/// different message class.
		/// </summary>
		public Task Run(IPrintCloudMessage message) => func((T)message);
	}

	public void RegisterHandler<TMessage>(MessageType messageType, Func<TMessage, Task> handler)
		where TMessage : IPrintCloudMessage
	{
		// TryAdd keeps the first handler registered for a type, so a second registration for that
		// type throws.
		var added = messageHandlers.TryAdd(messageType, new Runner<TMessage>(handler));

		if (!added)
		{
			throw new DuplicateMessageHandleException(messageType, $"Delicate message handler registered: {messageType}");
		}
	}

	public void RegisterHandler<TMessage>(IMessageHandler<TMessage> handler)
		where TMessage : IPrintCloudMessage
	{
		RegisterHandler<TMessage>(handler.MessageType, handler.Handle);
	}

	public async Task Route(IPrintCloudMessage message)
	{
		if (!messageHandlers.TryGetValue(message.MessageType, out var runner))
			return;

		await runner.Run(message);
	}
}
