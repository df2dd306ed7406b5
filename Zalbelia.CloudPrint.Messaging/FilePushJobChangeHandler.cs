/*
 * Handles a file-push job change by reloading the directory maps from storage and then filling the
 * RPC reply for the message id with "true". An exception from either step is logged and swallowed,
 * so if reloading fails no reply is filled and the caller sees no error.
 */
using Microsoft.Extensions.Logging;
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Zalbelia.CloudPrint.Model.Messaging;
using Zalbelia.CloudPrint.Printers;

namespace Zalbelia.CloudPrint.Messaging;

public class FilePushJobChangeHandler : IMessageHandler<FilePushJobChangeReq>
{
	private FilePushDirectoryMapsStorageService filePushDirectoryMapsStorageService;
	private RpcService rpcService;
	private ILogger<FilePushJobChangeHandler> logger;

	public FilePushJobChangeHandler(FilePushDirectoryMapsStorageService filePushDirectoryMapsStorageService, RpcService rpcService, ILogger<FilePushJobChangeHandler> logger)
	{
		this.filePushDirectoryMapsStorageService = filePushDirectoryMapsStorageService;
		this.rpcService = rpcService;
		this.logger = logger;
	}

	public MessageType MessageType => MessageType.FilePushChangeJob;
	public async Task Handle(FilePushJobChangeReq message)
	{
		try
		{
			await filePushDirectoryMapsStorageService.LoadDirectoryMaps();
			await rpcService.Fill(new RpcFillReq { MessageId = message.Id, Value = "true" });
		}
		catch (Exception ex)
		{
			logger.LogError(ex, ex.Message);
		}
	}
}
