/*
 * Runs the updater against a local HttpListener that serves a version file and a zip from an
 * in-memory map keyed by path. A temp folder holds an exe whose text "old" marks the installed
 * copy. Answer fills the map before each test, and Updater builds the updater with an AppData
 * pointing at this server and folder, plus a Restart double that counts crashes. Each test then
 * checks the exe's text, any delete-me files and the crash count to see whether an update
 * happened.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Windows.Service;
using Zalbelia.DataStructure;
using static Zalbelia.CloudPrint.Tests.StandIns;

namespace Zalbelia.CloudPrint.Tests;

public class UpdaterTests : IDisposable
{
    private const string EXE = "Zalbelia.CloudPrint.Windows.Service.exe";
    private readonly HttpListener server = new();
    /// <summary>
    /// Maps a request's absolute path to the content type and body to send; any path not in the map
    /// gets 404.
    /// </summary>
    private readonly Dictionary<string, (string ContentType, byte[] Body)> answers = new();
    /// <summary>
    /// Serves as the updater's WorkingDirectory, where the exe is replaced.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly string url;

    /// <summary>
    /// Only UpdateUrl and WorkingDirectory carry test values; the other members are empty or fixed.
    /// </summary>
    private class AppData(string updateUrl, string workingDirectory) : IAppData
    {
        public string CloudPrintApi => "";
        public bool IsLocalTesting => true;
        public string RegistrationDomain => "";
        public string InstallLink => "";
        public bool Register => false;
        public string UpdateUrl => updateUrl;
        public TimeSpan CheckInterval => TimeSpan.FromDays(1);
        public string WorkingDirectory => workingDirectory;
        public string BucketName => "";
    }

    /// <summary>Counts the crash that would make the service manager restart the service.</summary>
    private class Restart() : RestartWindowsService(NullLogger<RestartWindowsService>.Instance, null!)
    {
        public int Crashes;
        /// <summary>
        /// Counts the crash instead of performing it, so the test process keeps running.
        /// </summary>
        public override void CrashServiceForRestart() => Crashes++;
    }

    public UpdaterTests()
    {
        url = $"http://localhost:{FreePort()}/cloudbridge/";
        server.Prefixes.Add(url);
        server.Prefixes.Add(url.Replace("localhost", "127.0.0.1"));
        server.Start();
        // The serve loop is not awaited; it answers each request from answers, and Close sends the
        // response.
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                if (answers.TryGetValue(context.Request.Url!.AbsolutePath, out var answer))
                {
                    context.Response.ContentType = answer.ContentType;
                    context.Response.OutputStream.Write(answer.Body);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                context.Response.Close();
            }
        });
        // The text "old" marks the exe as not yet updated.
        File.WriteAllText(Path.Combine(folder, EXE), "old");
    }

    public void Dispose() => server.Close();

    private void Answer(string version, string contentType = "application/zip", string entry = EXE, string host = "localhost")
    {
        answers["/cloudbridge/cloud_version_file.json"] = ("application/json",
            Encoding.UTF8.GetBytes($"{{\"Version\":\"{version}\",\"DownloadUrl\":\"{url.Replace("localhost", host)}cloud_print.zip\"}}"));
        var zip = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed, and disposing the
        // archive first completes the zip before ToArray reads it.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            using var writer = new StreamWriter(archive.CreateEntry(entry).Open());
            writer.Write("new");
        }

        answers["/cloudbridge/cloud_print.zip"] = (contentType, zip.ToArray());
    }

    private (CloudPrintUpdater Updater, Restart Restart) Updater(string updateUrl)
    {
        var restart = new Restart();
        return (new CloudPrintUpdater(NullLogger<CloudPrintUpdater>.Instance, new AppData(updateUrl, folder), restart), restart);
    }

    private string Exe => File.ReadAllText(Path.Combine(folder, EXE));

    [Fact]
    public async Task NewerVersionReplacesTheExeKeepsTheOldOneToDeleteAndCrashes()
    {
        Answer("9.9.9.9");
        var (updater, restart) = Updater(url);

        // Unwrap returning true means an update was applied.
        Assert.True((await updater.Update()).Unwrap());

        Assert.Equal("new", Exe);
        // The replaced exe is expected to survive as a single delete-me-* file that still holds
        // the old content.
        var old = Assert.Single(Directory.GetFiles(folder, "delete-me-*"));
        Assert.Equal("old", File.ReadAllText(old));
        Assert.Equal(1, restart.Crashes);
        // Building a second updater stands in for the next start, which is expected to remove the
        // old exe within 5 s.
        using var restarted = Updater(url).Updater;
        Eventually(() => !File.Exists(old), "the old exe to be removed at the next start", 5);
    }

    [Theory]
    [InlineData("")]
    [InlineData("/")]
    public async Task SameVersionChangesNothingWithOrWithoutTrailingSlash(string slash)
    {
        // The update URL is tried with and without a trailing slash, and both must reach the
        // version file.
        var (updater, restart) = Updater(url.TrimEnd('/') + slash);
        // Serving the updater's own CurrentVersion means there is nothing newer to install.
        Answer(updater.CurrentVersion());

        Assert.False((await updater.Update()).Unwrap());
        Assert.Equal("old", Exe);
        Assert.Equal(0, restart.Crashes);
    }

    [Fact]
    public async Task MissingVersionFileIsNotFound()
    {
        var (updater, _) = Updater(url);

        // No answers are registered, so the version file request gets 404, which the updater must
        // report as NotFound.
        Assert.Equal(ResultType.NotFound, (await updater.Update()).Type);
        Assert.Equal("old", Exe);
    }

    /// <summary>
    /// Three downloads must be refused: one with an HTML content type, one zip without the exe
    /// entry, and one URL on another host. The last is served by this same listener, so the host
    /// alone causes its rejection.
    /// </summary>
    [Theory]
    [InlineData("text/html", EXE, "Invalid content", "localhost")]
    [InlineData("application/x-zip-compressed", "readme.txt", "ExeNotFound", "localhost")]
    [InlineData("application/zip", EXE, "InvalidDownloadUrl", "127.0.0.1")]
    public async Task DownloadMustBeAZipHoldingTheExeOnTheUpdateServer(string contentType, string entry, string error, string host)
    {
        Answer("9.9.9.9", contentType, entry, host);
        var (updater, restart) = Updater(url);

        var result = Assert.IsAssignableFrom<IResultError<bool>>(await updater.Update());
        Assert.Equal(error, result.Errors[0].Type);
        Assert.Equal("old", Exe);
        Assert.Equal(0, restart.Crashes);
    }
}
