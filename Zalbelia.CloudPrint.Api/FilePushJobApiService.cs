/*
 * Records a file push job with the cloud print service by posting the file's storage path, its
 * name and the directory map ID to the authenticated print-service route.
 */
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Api;

public class FilePushJobApiService
{
    private readonly CloudPrintCognitoApi cloudPrintCognitoApi;
    const string ROUTE = "file-push-job";

    public FilePushJobApiService(CloudPrintCognitoApi cloudPrintCognitoApi)
    {
        this.cloudPrintCognitoApi = cloudPrintCognitoApi;
    }

    public Task<IResultMonad<FilePushJobAddRes>> AddJob(string fileStoragePath, string fileNameAndExtension,
        Guid filePushDirectoryMapUniversalId)
    {
        // No action is passed, so the request goes to {CloudPrintApi}/print-service/file-push-job.
        return cloudPrintCognitoApi.Post<FilePushJobAddReq, FilePushJobAddRes>(ROUTE, new FilePushJobAddReq
        {
            FileStoragePath = fileStoragePath,
            FileNameAndExtension = fileNameAndExtension,
            FilePushDirectoryMapUniversalId = filePushDirectoryMapUniversalId
        });
    }
}
