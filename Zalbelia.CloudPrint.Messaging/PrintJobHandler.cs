/*
 * Runs a print job in order. It loads the registration config, downloads the job's file from
 * storage, prints it through the machine printer service using an executable from the installed
 * directory, and then marks the job completed. Because the steps run one after another, the job is
 * marked completed only when Print returns without throwing.
 */
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Model.Messaging;
using Zalbelia.CloudPrint.Printers;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Messaging;

public class PrintJobHandler : IMessageHandler<PrinterJobReq>
{
	private readonly IMachinePrinterService machinePrinterService;
	private readonly CloudPrintRegistrationService cloudPrintRegistrationService;
	private readonly S3Downloader s3Downloader;
	private readonly PrintJobStorageService printJobStorageService;

	public PrintJobHandler(
		IMachinePrinterService machinePrinterService,
		CloudPrintRegistrationService cloudPrintRegistrationService,
		S3Downloader s3Downloader,
		PrintJobStorageService printJobStorageService)
	{
		this.machinePrinterService = machinePrinterService;
		this.cloudPrintRegistrationService = cloudPrintRegistrationService;
		this.s3Downloader = s3Downloader;
		this.printJobStorageService = printJobStorageService;
	}

	public MessageType MessageType => MessageType.PrintJob;

	public async Task Handle(PrinterJobReq message)
	{
		// The config is loaded before GetInstalledDirectory is read below.
		cloudPrintRegistrationService.LoadConfig().Unwrap();
		
		var filePath = await DownloadFile(message);

		await machinePrinterService.Print(new PrintFileInfo(message.PrinterJob.Printer.Name,
			filePath,
			Path.Combine(cloudPrintRegistrationService.GetInstalledDirectory(), "SumatraPDF.exe"),
			message.PrinterJob.Copies));

		await printJobStorageService.JobCompleted(message.PrinterJob);
	}

	private async Task<string> DownloadFile(PrinterJobReq message)
	{
		// The extension is taken from the last dot, so "report.docx" gives ".docx". A name with no
		// dot, or whose only dot is the first character such as ".hidden" (index 0), falls back to
		// ".pdf".
		int dotIndex = message.PrinterJob.Name.LastIndexOf(".");
		if (dotIndex > 0)
		{
			return await s3Downloader.Download(message.PrinterJob.FileStoragePath, message.PrinterJob.Name.Substring(dotIndex));
		}

		return await s3Downloader.Download(message.PrinterJob.FileStoragePath, ".pdf");
	}
}
