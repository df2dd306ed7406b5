/*
 * Keeps an in-memory list of file-push directory maps fetched from the cloud print API.
 * LoadDirectoryMaps requests the list, unwraps the result and replaces the whole list reference;
 * if anything throws, the error is logged and the list held before stays in place. Other code
 * reads the current list through DirectoryMaps.
 */
using Microsoft.Extensions.Logging;
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Printers;

public class FilePushDirectoryMapsStorageService
{
    public FilePushDirectoryMapsStorageService(ILogger<FilePushDirectoryMapsStorageService> logger, CloudPrintCognitoApi cloudPrintCognitoApi)
    {
        this.logger = logger;
        this.cloudPrintCognitoApi = cloudPrintCognitoApi;
        // Starts empty rather than null, so readers before the first load see zero maps.
        directoryMaps = [];
    }

    private const string ROUTE = "file-push-directory-map";
    private ILogger<FilePushDirectoryMapsStorageService> logger;
    private IReadOnlyList<FilePushDirectoryMap> directoryMaps;
    private CloudPrintCognitoApi cloudPrintCognitoApi;

    public IReadOnlyList<FilePushDirectoryMap> DirectoryMaps
    {
        // Volatile access lets a list reference replaced on another thread become visible to
        // readers here.
        get => Volatile.Read(ref directoryMaps);
        set => Volatile.Write(ref directoryMaps, value);
    }

    public Task<IResultMonad<List<FilePushDirectoryMap>>> GetFilePushDirectoryMapsFromService() =>
        cloudPrintCognitoApi.Get<List<FilePushDirectoryMap>>(ROUTE, null);

    public async Task LoadDirectoryMaps()
    {
        try
        {
            directoryMaps = await Result.Unwrap(GetFilePushDirectoryMapsFromService());
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting directory maps");
        }
    }
}
