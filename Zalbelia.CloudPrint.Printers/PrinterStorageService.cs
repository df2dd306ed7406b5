/*
 * Syncs this machine's local printers with the cloud print API and reads printer data back from
 * it. UpdatePrinters gathers the local printer names, looks up each one's page sizes, and posts
 * both in one update request. GetPrintersFromService lists printers and Pong calls the pong
 * action, each returning the service result as it comes.
 */
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Microsoft.Extensions.Logging;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Printers;

public class PrinterStorageService
{
    private IMachinePrinterService machinePrinterService;
    private CloudPrintCognitoApi cloudPrintCognitoApi;
    private ILogger<PrinterStorageService> logger;
    private const string ROUTE = "printer";
    public PrinterStorageService(IMachinePrinterService machinePrinterService, CloudPrintCognitoApi cloudPrintCognitoApi, ILogger<PrinterStorageService> logger)
    {
        this.machinePrinterService = machinePrinterService;
        this.cloudPrintCognitoApi = cloudPrintCognitoApi;
        this.logger = logger;
    }

    public async Task<IResultMonad<UpdatePrinterRsp>> UpdatePrinters()
    {
        var printerNames = machinePrinterService.GetMachinePrintersNames();

        var printerPageSizes = new Dictionary<string, List<PrinterPageSize>>();
        // Dictionary.Add throws on a repeated key, so two printers reporting the same name would
        // end the update with an exception before anything is posted.
        printerNames.ForEach(p => 
        { 
            printerPageSizes.Add(p, machinePrinterService.GetMachinePrinterPageSize(p)); 
        });

        var rqModel = new UpdatePrintersRq()
        {
            PrinterNames = printerNames,
            PrinterPageSizes = printerPageSizes
        };

        return await cloudPrintCognitoApi.Post<UpdatePrintersRq, UpdatePrinterRsp>(ROUTE, rqModel, "update");
    }

    public async Task<IResultMonad<List<Printer>>> GetPrintersFromService()
    {
        // A null action requests the route itself, the same way the directory map and scanner
        // lists are fetched.
        return await cloudPrintCognitoApi.Get<List<Printer>>(ROUTE, null);
    }

    public async Task<IResultMonad<SingleResponse<int>>> Pong()
    {
        return await cloudPrintCognitoApi.Get<SingleResponse<int>>(ROUTE, "pong");
    }
}
