/*
 * Handles a refresh-printers message by starting the printer update on a background task and
 * returning at once, so the caller does not wait for it. When the update finishes, the RPC reply
 * is filled with "true". If it fails, the error is logged and no reply is filled.
 */
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Zalbelia.CloudPrint.Model.Messaging;
using Zalbelia.CloudPrint.Printers;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Messaging;

public class RefreshPrintersHandler : IMessageHandler<RefreshPrintersReq>
{
	private readonly PrinterStorageService printerStorageService;
	private readonly CloudPrintLogApi logger;
	private readonly RpcService rpcService;

	public MessageType MessageType => MessageType.RefreshPrinters;

	public RefreshPrintersHandler(PrinterStorageService printerStorageService, CloudPrintLogApi logger, RpcService rpcService)
	{
		this.printerStorageService = printerStorageService;
		this.logger = logger;
		this.rpcService = rpcService;
	}

	public Task Handle(RefreshPrintersReq message)
	{
		Task.Run(async () =>
		{
			try
			{
				await printerStorageService.UpdatePrinters().Unwrap();
				await rpcService.Fill(new RpcFillReq { Value = "true", MessageId = message.Id });
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message, ex);
			}
		});

		// This completed task is returned while the background work may still be running.
		return Task.FromResult(0);
	}
}
