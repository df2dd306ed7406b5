using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Messaging;
using Zalbelia.CloudPrint.Model;
using Zalbelia.CloudPrint.Printers;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Windows.Service;

/// <summary>
/// Once the service is configured, loads the cloud's file push directory maps and every <see cref="PushInterval"/>
/// pushes each file found in a map's local folder: uploaded to <see cref="IAppData.BucketName"/>, registered as a
/// file push job, then removed. A file whose upload or job fails stays for the next round.
/// </summary>
public class FilePushWorkerService(
    FilePushDirectoryMapsStorageService filePushDirectoryMapsStorageService,
    S3ConnectionService s3ConnectionService,
    FilePushJobApiService filePushJobApiService,
    CloudPrintRegistrationService cloudPrintRegistrationService,
    IAppData appData,
    ILogger<FilePushWorkerService> logger) : BackgroundService
{
    public TimeSpan PushInterval { get; set; } = TimeSpan.FromSeconds(10);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!cloudPrintRegistrationService.HasBeenConfigured() && !stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
        }

        await filePushDirectoryMapsStorageService.LoadDirectoryMaps();
        while (!stoppingToken.IsCancellationRequested)
        {
            foreach (var directoryMap in filePushDirectoryMapsStorageService.DirectoryMaps)
            {
                try
                {
                    await Push(directoryMap, stoppingToken);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Unable to push the files of {}", directoryMap.LocalDirectoryPath);
                }
            }

            await Task.Delay(PushInterval, stoppingToken);
        }
    }

    private async Task Push(FilePushDirectoryMap directoryMap, CancellationToken cancellationToken)
    {
        var files = Directory.GetFiles(directoryMap.LocalDirectoryPath);
        if (files.Length == 0)
        {
            return;
        }

        var s3Helper = await s3ConnectionService.CreateClient(appData.BucketName).Unwrap();
        foreach (var file in files)
        {
            try
            {
                var fileStoragePath = await s3Helper.UploadDocument(file, cancellationToken);
                await filePushJobApiService.AddJob(fileStoragePath, Path.GetFileName(file), directoryMap.UniversalId).Unwrap();
                File.Delete(file);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Unable to push {}", file);
            }
        }
    }
}
