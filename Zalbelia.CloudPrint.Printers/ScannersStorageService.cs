/*
 * Fetches the list of scanners from the cloud print API under the scanner route, passing no
 * action, and returns the task with its wrapped result unawaited.
 */
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Printers;

public class ScannersStorageService
{
    private CloudPrintCognitoApi cloudPrintCognitoApi;
    private const string ROUTE = "scanner";
    public ScannersStorageService(CloudPrintCognitoApi cloudPrintCognitoApi)
    {
        this.cloudPrintCognitoApi = cloudPrintCognitoApi;
    }

    public Task<IResultMonad<List<Scanner>>> GetScannersFromService() =>
        cloudPrintCognitoApi.Get<List<Scanner>>(ROUTE, null);
}
