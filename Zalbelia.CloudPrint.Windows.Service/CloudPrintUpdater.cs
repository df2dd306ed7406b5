/*
 * Keeps the service executable current from an update server. A timer calls Update every
 * CheckInterval, first after one interval. Update fetches a JSON version record from UpdateUrl,
 * and when its Version string differs from this assembly's version, UpdateRunningService downloads
 * a zip from the same host and unpacks it in a temp directory. It then swaps the new executable in
 * by renaming the running one to a delete-me-* name, and ends the process through
 * RestartWindowsService. The constructor also starts a background sweep that deletes delete-me-*
 * files left by an earlier swap.
 */
using System.IO.Compression;
using System.Net;
using Newtonsoft.Json;
using Zalbelia.CloudPrint.Interface;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Windows.Service;

/// <summary>
/// This is a service that will periodically check if there is an update available for the cloud print windows app. 
/// </summary>
public class CloudPrintUpdater: IDisposable
{
    private readonly HttpClient httpClient;
    private readonly ILogger<CloudPrintUpdater> logger;
    private readonly IAppData appData;
    
    /// <summary>
    /// Periodically run calls <see cref="Update()"/> on a background thread. 
    /// </summary>
    private readonly Timer timer;

    /// <summary>
    /// Called only after the new executable has been moved into place.
    /// </summary>
    private readonly RestartWindowsService restartWindowsService;
    

    /// <summary>
    /// Both media types count as a zip download; IsZipFile compares them case-insensitively.
    /// </summary>
    public const string ZIP_CONTENT = "application/zip";
    public const string ZIP_X_CONTENT = "application/x-zip-compressed";

    /// <summary>
    /// Appended to UpdateUrl by CreateUpdateUrl to form the address of the version record.
    /// </summary>
    public string VERSION_FILE = "cloud_version_file.json";

    /// <summary>
    /// The cloud print executable name that will be kept up to date
    /// </summary>
    /// <returns></returns>
    /// <remarks>
    /// Some environments are misconfigured so we cannot mix up a directory and a file location.
    /// </remarks>
    public string CLIENT_PRINT_SERVICE = "Zalbelia.CloudPrint.Windows.Service.exe"; 
    
    public CloudPrintUpdater(ILogger<CloudPrintUpdater> logger, IAppData appData, RestartWindowsService restartWindowsService)
    {
        httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("zalbelia-cloud-print/1.0.0.0");

        this.logger = logger;
        this.appData = appData;
        this.restartWindowsService = restartWindowsService;
        
        // System.Threading.Timer with due time and period both set to CheckInterval, so the first
        // check runs one interval after construction, not at startup. The callback hands the work
        // to Task.Run and returns at once. Any exception from Update or Unwrap is caught and
        // logged inside that task, since nothing awaits it.
        timer = new Timer((_) =>
        {
            _ = Task.Run(async () =>
                {
                    try
                    {
                        await Update().Unwrap();
                    }
                    catch (Exception e)
                    {
                        this.logger.LogError(e, e.Message);
                    }
                }
            );
        }, null, appData.CheckInterval, appData.CheckInterval);

        // Runs once the timer exists; the sweep itself is started on Task.Run, so construction
        // does not wait for any file deletion.
        CleanOldVersions();
    }

    private void CleanOldVersions()
    {
        _ = Task.Run(() =>
        {
            // The pattern matches the names UpdateRunningService gives to replaced executables, so
            // each start removes those left by the previous swap.
            var oldAssemblies =  Directory.GetFiles(appData.WorkingDirectory, "delete-me-*");
            foreach ( var file in oldAssemblies)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    //swallow it & and hope it gets cleaned up next time
                }
            }
        });
           
    }

    public string CurrentVersion()
    {
        var versionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!.ToString();
        logger.LogInformation("Cloud print version: {}", versionNumber);
        return versionNumber;
    }

    public async Task<IResultMonad<CloudPrintVersion>> FetchCurrentVersion()
    {
        var url = CreateUpdateUrl();

        // A 200 body is deserialized into CloudPrintVersion, and 404 becomes NotFound. Any other
        // status becomes Fatal with the status and the body text, or with empty texts if the body
        // cannot be read. Exceptions from GetAsync itself are not caught here and reach the
        // caller.
        var result = await httpClient.GetAsync(url);
        switch (result.StatusCode)
        {
            case HttpStatusCode.OK:
                var rawString = await result.Content.ReadAsStringAsync();
                var value = JsonConvert.DeserializeObject<CloudPrintVersion>(rawString);
                return Result.Of(value!);
            case HttpStatusCode.NotFound:
                return Result.NotFound<CloudPrintVersion>();
            default:
                try
                {
                    var rawMessage = await result.Content.ReadAsStringAsync();
                    return Result.Fatal<CloudPrintVersion>($"Unexpected error {result.StatusCode}", rawMessage);
                }
                catch (Exception ex)
                {
                    return Result.Fatal<CloudPrintVersion>("", "");
                }
        }
    }

    public Task<IResultMonad<bool>> Update()
    {
        // The fetched result and UpdateIfNewer are combined through Result.SelectMany; the timer
        // callback is the caller that Unwraps and logs the outcome.
        return Result.SelectMany<CloudPrintVersion, bool>(FetchCurrentVersion(), UpdateIfNewer);
    }

    private async Task<IResultMonad<bool>> UpdateIfNewer(CloudPrintVersion remoteVersion)
    {
        var workingDirectory = appData.WorkingDirectory;
        var file = Path.Combine(workingDirectory, CLIENT_PRINT_SERVICE);
        
        // The executable must exist in WorkingDirectory before anything is downloaded, because the
        // swap renames exactly this path.
        var exists = File.Exists(file);
        if (!exists)
        {
            return Result.Fatal<bool>("FileMissing", "Unable to find cloud print exe.");
        }
        
        var currentVersion = CurrentVersion();
        var doesVersionsDiffer = currentVersion != remoteVersion.Version;
        if (!doesVersionsDiffer)
        {
            return Result.Of(false);
        }

        return await UpdateRunningService(remoteVersion, workingDirectory, file);
    }
    
    /// <summary>
    /// Note the way we upgrade a running service is odd.
    /// We cannot delete the file because it is running, but we can rename it.
    /// So,
    /// 1. we download the new version, from the update server's host only.
    /// 2. rename cloud print to a delete me
    /// 3. Move the new file into the cloud print exe location
    /// 4. Restart the cloud print service
    /// </summary>
    /// <param name="version"></param>
    /// <returns></returns>
    public async Task<IResultMonad<bool>> UpdateRunningService(CloudPrintVersion version,  string currentDirectory, string exeFullPath)
    {
        var downloadUri = new Uri(version.DownloadUrl);
        // Only the host is compared, not scheme or port. With UpdateUrl on host A, a DownloadUrl
        // on host A passes, while one on host B returns InvalidDownloadUrl before any request is
        // sent.
        if (downloadUri.Host != new Uri(appData.UpdateUrl).Host)
        {
            return Result.Fatal<bool>("InvalidDownloadUrl", "The download is not on the update server: " + downloadUri.Host);
        }

        var result = await httpClient.GetAsync(downloadUri);
        switch (result.StatusCode)
        {
            case HttpStatusCode.OK:
                // MediaType leaves out parameters such as charset, so a header carrying extra
                // parameters still matches on the bare type.
                var applicationContent = result.Content.Headers.ContentType!.MediaType;
                if (!IsZipFile(applicationContent!))
                {
                    return Result.Fatal<bool>("Invalid content", "Expected a zip file got a " + applicationContent);
                }
                
                // A new uniquely named temp directory for each download, removed in the finally
                // block whatever the outcome.
                var tempDirectory = Directory.CreateTempSubdirectory();
                try
                {
                    var fileName = "cloud_print.zip";
                    var filePath = Path.Combine(tempDirectory.FullName, fileName);
                    // The using block closes the written file before ExtractToDirectory reads it.
                    await using (var file = File.Create(filePath))
                    {
                        await result.Content.CopyToAsync(file);
                    }

                    // The archive is unpacked beside itself. GetFiles also searches
                    // subdirectories, so the executable may sit in a folder inside the zip; the
                    // first match is used.
                    ZipFile.ExtractToDirectory(filePath, tempDirectory.FullName);
                    var extractedPath = tempDirectory.GetFiles(CLIENT_PRINT_SERVICE, SearchOption.AllDirectories)
                        .FirstOrDefault();
                    if (extractedPath is not null)
                    {
                        // The delete-me- prefix plus a new GUID gives a unique name that
                        // CleanOldVersions matches on a later start.
                        var existIgnoredFile = Path.Combine(currentDirectory, $"delete-me-{Guid.NewGuid()}{CLIENT_PRINT_SERVICE}");
                        File.Move(exeFullPath, existIgnoredFile);
                        try
                        {
                            // Moving the extracted file out of the temp directory keeps it safe
                            // from the recursive delete in the finally block.
                            File.Move(extractedPath.FullName, exeFullPath);
                        }
                        catch
                        {
                            // The running exe goes back, so that the clean-up at the next start keeps it.
                            File.Move(existIgnoredFile, exeFullPath);
                            // The rethrow reaches the outer catch, which logs it and returns
                            // Of(false) with the old executable back at its path.
                            throw;
                        }
                        // The process may end before Result.Of(true) reaches the caller.
                        restartWindowsService.CrashServiceForRestart();
                        return Result.Of(true);

                    }
                    else
                    {
                        return Result.Fatal<bool>("ExeNotFound", "The zip file is missing the service file");
                    }

                }
                catch (Exception ex)
                {
                    // Failures while writing, extracting or swapping are logged and reported as a
                    // plain false, not as Fatal.
                    this.logger.LogError(ex, ex.Message);
                    return Result.Of(false);
                }
                finally
                {
                    try
                    {
                        // A failed temp clean-up is only logged and does not change the returned
                        // result.
                        tempDirectory.Delete(true);
                    }
                    catch (Exception ex)
                    {
                        this.logger.LogError(ex, ex.Message);
                    }
                    
                }
            default:
                try
                {
                    var rawMessage = await result.Content.ReadAsStringAsync();
                    return Result.Fatal<bool>($"Unexpected error {result.StatusCode}", rawMessage);
                }
                catch (Exception ex)
                {
                    return Result.Fatal<bool>("UnexpectedError", "");
                }
        }
    }

    private bool IsZipFile(string applicationContent)
    {
        // Exact match apart from case: Application/Zip passes, application/zip-archive does not.
        return StringComparer.OrdinalIgnoreCase.Compare(applicationContent, ZIP_CONTENT) == 0 ||
               StringComparer.OrdinalIgnoreCase.Compare(applicationContent, ZIP_X_CONTENT) == 0;
    }

    private Uri CreateUpdateUrl()
    {
        // Exactly one slash joins base and VERSION_FILE: a base ending in updates gets a slash
        // added, one ending in updates/ does not.
        if (this.appData.UpdateUrl.EndsWith('/'))
        {
            return new Uri(this.appData.UpdateUrl + VERSION_FILE);    
        }
        else
        {
            return new Uri(this.appData.UpdateUrl + "/" + VERSION_FILE);
        }
    }

    public void Dispose()
    {
        httpClient.Dispose();
        timer.Dispose();
    }
}

/// <summary>
/// Shape of the JSON version record. Version is compared as a string, and DownloadUrl must be on
/// the update server's host.
/// </summary>
public class CloudPrintVersion
{
    public string Version { get; set; }
    public string DownloadUrl { get; set; }
}
