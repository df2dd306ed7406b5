/*
 * Submits a scanner job by posting the payload and scanner id to the scanner-job route through
 * CloudPrintCognitoApi. It returns the add result unchanged, with no action argument given.
 */
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Api;

public class ScannerJobApiService(
    CloudPrintCognitoApi cloudPrintCognitoApi)
{
    const string ROUTE = "scanner-job";
    public Task<IResultMonad<ScannerJobAddRes>> AddJob(string payload, Guid scannerUniversalId)
    {
        return cloudPrintCognitoApi.Post<ScannerJobAddReq, ScannerJobAddRes>(
            ROUTE, 
            new ScannerJobAddReq()
            {
                Payload = payload,
                ScannerUniversalId = scannerUniversalId,
            });
    }
}
