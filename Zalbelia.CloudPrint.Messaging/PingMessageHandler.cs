/*
 * Answers a ping by calling Pong on the printer storage service and then filling the RPC reply for
 * the message id with "true". Nothing is caught here, so a failing Pong leaves the reply unfilled
 * and the exception reaches the caller.
 */
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Zalbelia.CloudPrint.Model.Messaging;
using Zalbelia.CloudPrint.Printers;

namespace Zalbelia.CloudPrint.Messaging;

public class PingMessageHandler : IMessageHandler<PingReq>
{
	private readonly PrinterStorageService printerStorageService;
	private readonly RpcService rpcService;

	public MessageType MessageType => MessageType.Ping;

	public PingMessageHandler(PrinterStorageService printerStorageService, RpcService rpcService)
	{
		this.printerStorageService = printerStorageService;
		this.rpcService = rpcService;
	}

	public async Task Handle(PingReq message)
	{
		await printerStorageService.Pong();
		await rpcService.Fill(new RpcFillReq {MessageId = message.Id, Value = "true"});
	}
}
