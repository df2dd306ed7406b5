/*
 * Tells the cloud print API that a printer job has finished by posting the job id and its
 * printer's universal id to the print-job-completed action under the printerjob route, returning
 * the service's boolean response wrapped in a result.
 */
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Printers;
public class PrintJobStorageService
{
    private CloudPrintCognitoApi cloudPrintCognitoApi;
    private const string ROUTE = "printerjob";
    public PrintJobStorageService(CloudPrintCognitoApi cloudPrintCognitoApi)
    {
        this.cloudPrintCognitoApi = cloudPrintCognitoApi;
    }

    public async Task<IResultMonad<SingleResponse<bool>>> JobCompleted(PrinterJob printerJob)
    {
        return await cloudPrintCognitoApi.Post<PrintJobCompletedReq, SingleResponse<bool>>(
            ROUTE, 
            new PrintJobCompletedReq()
            {
                PrinterUniqueId = printerJob.Printer.UniversalId,
                PrintJobId = printerJob.Id
            }, 
            "print-job-completed");
    }
}
