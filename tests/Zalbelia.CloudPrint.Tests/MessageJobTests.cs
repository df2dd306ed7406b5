/*
 * Tests the print-service message path end to end. Each test builds a host and passes a prefixed
 * message body through the host's deserializer and router. It then checks what the service did:
 * the calls recorded per endpoint path, the S3 bucket, the cups-pdf output folder or a service's
 * state. Call counts are taken before a message is handled and compared afterwards, because
 * recorded calls remain from earlier tests. Work that can finish after Route returns is awaited
 * with Eventually or WaitForCall. The SQS worker, the cloud log, the deserializer, the router and
 * the Windows printer service are also tested on their own.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.SQS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Messaging;
using Zalbelia.CloudPrint.Model.Messaging;
using Zalbelia.CloudPrint.Printers;
using Zalbelia.CloudPrint.Printers.Windows;
using Zalbelia.CloudPrint.Windows.Service;
using static Zalbelia.CloudPrint.Tests.StandIns;

namespace Zalbelia.CloudPrint.Tests;

public class MessageJobTests
{
    /// <summary>
    /// Deserializes the body with the host's MessageDeserializerService and routes the request
    /// through the host's MessageRouter, so a test exercises both the prefix parsing and the
    /// handlers the host registered; any exception from either reaches the caller, which the
    /// missing-document test relies on.
    /// </summary>
    private static Task Handle(IHost host, string body) =>
        host.Services.GetRequiredService<MessageRouter>()
            .Route(host.Services.GetRequiredService<MessageDeserializerService>().Message(body));

    /// <summary>
    /// True once any recorded rpc/fill call carries this message id; ids are fresh GUIDs, so a
    /// match comes from the current test only.
    /// </summary>
    private static bool Filled(string id) => Calls("print-service/rpc/fill").Any(call => (string)call["messageId"]! == id);

    [Fact]
    public async Task PingSendsPongThenFillsTheRpc()
    {
        using var host = Host();
        // The count is read first, so the assertion expects exactly one more pong instead of an
        // absolute number.
        var pongs = Calls("print-service/printer/pong").Count;
        var id = Guid.NewGuid().ToString();

        await Handle(host, $"3_{{\"id\":\"{id}\"}}");

        Assert.Equal(pongs + 1, Calls("print-service/printer/pong").Count);
        // The fill for this ping is polled for, and its value is the string "true".
        Assert.Equal("true", (string)WaitForCall("print-service/rpc/fill", call => (string)call["messageId"]! == id)["value"]!);
    }

    [Fact]
    public async Task RefreshPrintersSendsTheCupsPrintersAndTheirPageSizes()
    {
        using var host = Host();
        var id = Guid.NewGuid().ToString();
        // The index of the first update this test can cause; after the fill, Calls(...)[updates]
        // is the update sent by this refresh.
        var updates = Calls("print-service/printer/update").Count;

        await Handle(host, $"2_{{\"id\":\"{id}\"}}");

        // Handle can return before the fill is posted, so the test polls for it.
        Eventually(() => Filled(id), "the refresh fill");
        var update = Calls("print-service/printer/update")[updates];
        Assert.Contains("PDF", update["printerNames"]!.Select(name => (string)name!));
        // The first page size listed for the PDF printer must be the default one.
        Assert.True((bool)update["printerPageSizes"]!["PDF"]![0]!["IsDefault"]!);
    }

    [Fact]
    public async Task PrintJobDownloadsFromS3PrintsEachCopyAndCompletesTheJob()
    {
        using var host = Host();
        // A fresh GUID under 42/ gives each run its own object; the job below refers to it as
        // cloud-print/42/<guid>.pdf, bucket name first.
        var key = $"42/{Guid.NewGuid()}.pdf";
        using var s3 = new AmazonS3Client("test", "test", new AmazonS3Config { RegionEndpoint = Amazon.RegionEndpoint.USEast2 });
        // A minimal PDF is uploaded so the print job has a document to download.
        await s3.PutObjectAsync(new PutObjectRequest
        {
            BucketName = "cloud-print", Key = key,
            ContentBody = "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj 2 0 obj<</Type/Pages/Kids[]/Count 0>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n"
        });
        // Files already in the PDF folder; two copies must add exactly two.
        var printed = PrintedPdfs();
        // A random id of 1000 or more, so the completion match is unlikely to hit a job from
        // another run.
        var jobId = Random.Shared.Next(1000, int.MaxValue);

        await Handle(host, $"1_{{\"id\":\"p\",\"printerJob\":{{\"id\":{jobId},\"fileStoragePath\":\"cloud-print/{key}\",\"name\":\"a.pdf\",\"copies\":2," +
                           "\"printer\":{\"name\":\"PDF\",\"universalId\":\"11111111-2222-3333-4444-555555555555\"}}}");

        // The completion is found by job id and must carry the universalId of the printer in the
        // request.
        var completed = WaitForCall("print-service/printerjob/print-job-completed", call => (long)call["printJobId"]! == jobId);
        Assert.Equal("11111111-2222-3333-4444-555555555555", (string)completed["printerUniqueId"]!);
        // Printed files can appear after the completion call, so the count is polled.
        Eventually(() => PrintedPdfs() == printed + 2, "two copies printed on PDF");
    }

    [Fact]
    public async Task PrintJobOfAMissingDocumentFailsWithoutCompleting()
    {
        using var host = Host();
        var jobId = Random.Shared.Next(1000, int.MaxValue);

        // The failed download surfaces from Route as NoSuchKeyException, the S3 error for an
        // absent key; this printer has no universalId.
        await Assert.ThrowsAsync<NoSuchKeyException>(() => Handle(host,
            $"1_{{\"id\":\"p\",\"printerJob\":{{\"id\":{jobId},\"fileStoragePath\":\"cloud-print/42/none.pdf\",\"name\":\"none.pdf\",\"copies\":1,\"printer\":{{\"name\":\"PDF\"}}}}}}"));

        // A job whose download failed posts no completion.
        Assert.DoesNotContain(Calls("print-service/printerjob/print-job-completed"), call => (long)call["printJobId"]! == jobId);
    }

    [Fact]
    public async Task FilePushChangeJobReloadsTheDirectoryMaps()
    {
        var mapId = Guid.NewGuid();
        // The map is written before the host is built; after the 7_ message the storage service
        // must hold exactly this map, with this id and path.
        EditData(data => data["filePushDirectoryMaps"] = Newtonsoft.Json.Linq.JArray.FromObject(
            new[] { new { universalId = mapId, name = "scans", localDirectoryPath = "/tmp/scans" } }));
        using var host = Host();
        var id = Guid.NewGuid().ToString();

        await Handle(host, $"7_{{\"id\":\"{id}\"}}");

        var map = Assert.Single(host.Services.GetRequiredService<FilePushDirectoryMapsStorageService>().DirectoryMaps);
        Assert.Equal(mapId, map.UniversalId);
        Assert.Equal("/tmp/scans", map.LocalDirectoryPath);
        Assert.True(Filled(id));
    }

    [Fact]
    public async Task WorkerDeletesUnknownAndBrokenMessagesAndHandlesTheNext()
    {
        using var host = Host();
        var queueUrl = (string)Registered["QueueUrl"]!;
        using var sqs = new AmazonSQSClient("test", "test", new AmazonSQSConfig { AuthenticationRegion = "us-east-2", RegionEndpoint = Amazon.RegionEndpoint.USEast2 });
        var id = Guid.NewGuid().ToString();
        // The order matters: the ping's fill can only arrive if the worker got past the unknown 4_
        // message and the unparsable body.
        foreach (var body in new[] { "4_{\"id\":\"x\"}", "broken", $"3_{{\"id\":\"{id}\"}}" })
        {
            await sqs.SendMessageAsync(queueUrl, body);
        }

        // Created from the host's services and started here, so the test controls when the worker
        // runs and stops.
        var worker = ActivatorUtilities.CreateInstance<SqsWorkerService>(host.Services);
        await worker.StartAsync(CancellationToken.None);
        try
        {
            Eventually(() => Filled(id), "the ping after the unknown and the broken message");
            // An empty queue shows the two bad messages were deleted and were not only skipped;
            // the attribute is approximate, so it is polled.
            Eventually(() => sqs.GetQueueAttributesAsync(queueUrl, ["ApproximateNumberOfMessages"]).Result
                .ApproximateNumberOfMessages == 0, "the queue to be emptied");
        }
        finally
        {
            // Stopping in finally ends the worker loop even when a wait above fails.
            await worker.StopAsync(CancellationToken.None);
        }

        // After StopAsync the worker's execution task has finished.
        Assert.True(worker.ExecuteTask!.IsCompleted);
    }

    [Fact]
    public void CloudLogPostsTheMachinesId()
    {
        using var host = Host();
        // A unique token lets the test find its own log call, which is matched by a Token that
        // ends with it.
        var token = $"test-log-{Guid.NewGuid()}";

        host.Services.GetRequiredService<CloudPrintLogApi>().LogError(token, new Exception("boom"));

        var log = WaitForCall("print-service/log", call => ((string)call["Token"]!).EndsWith(token));
        Assert.Equal("Error", (string)log["Type"]!);
        // The Message field is itself a JSON string and is parsed a second time; it carries the
        // registered machine's UniversalId and the exception text.
        var message = Newtonsoft.Json.Linq.JObject.Parse((string)log["Message"]!);
        Assert.Equal((string)Registered["UniversalId"]!, (string)message["PrintMachineService"]!["UniversalId"]!);
        Assert.Equal("boom", (string)message["ExceptionMessage"]!);
    }

    [Fact]
    public void DeserializerReadsTheTypePrefixAndRefusesUnknownTypes()
    {
        var deserializer = new MessageDeserializerService();

        // The prefix before the underscore picks the request type and the rest is JSON; copies 3
        // lands in PrinterJob.Copies.
        var job = Assert.IsType<PrinterJobReq>(deserializer.Message("1_{\"id\":\"a\",\"printerJob\":{\"name\":\"x.pdf\",\"copies\":3}}"));
        Assert.Equal(3, job.PrinterJob.Copies);
        Assert.IsType<FilePushJobChangeReq>(deserializer.Message("7_{\"id\":\"a\"}"));
        // A numeric prefix without a known type throws UnknownMessageTypeException; a non-numeric
        // prefix throws FormatException.
        Assert.Throws<UnknownMessageTypeException>(() => deserializer.Message("4_{\"id\":\"a\"}"));
        Assert.Throws<FormatException>(() => deserializer.Message("x_{\"id\":\"abcdef\"}"));
    }

    [Fact]
    public async Task RouterRefusesASecondHandlerAndIgnoresUnhandledTypes()
    {
        var router = new MessageRouter();
        var handled = 0;
        // The handler counts its calls in handled.
        router.RegisterHandler<PingReq>(MessageType.Ping, _ => Task.FromResult(handled++));

        Assert.Throws<DuplicateMessageHandleException>(() => router.RegisterHandler<PingReq>(MessageType.Ping, _ => Task.CompletedTask));
        // No handler is registered for RefreshPrintersReq, so routing it neither throws nor
        // counts, which leaves handled at 1 after the ping.
        await router.Route(new RefreshPrintersReq { Id = "r" });
        await router.Route(new PingReq { Id = "p" });
        Assert.Equal(1, handled);
    }

    [Fact]
    public async Task PrinterServiceSkipsRedirectedPrintersAndWritesOnlyInsideTheTempFolder()
    {
        var printers = new WindowsPrinterService();

        // A printer whose name is marked "(Redirected n)" is not imported.
        Assert.False(WindowsPrinterService.ImportPrinter("HP (Redirected 3)"));
        Assert.True(WindowsPrinterService.ImportPrinter("PDF"));
        // One byte, 65, written to a temp file reads back as "A".
        var file = await printers.WriteTempFile($"{Guid.NewGuid()}.txt", new MemoryStream([65]));
        Assert.Equal("A", File.ReadAllText(file));
        // A name that climbs out of the temp folder with ../ is refused with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => printers.WriteTempFile("../escape.txt", new MemoryStream()));
    }

    /// <summary>The files cups-pdf has written to ~/PDF of the user running the tests.</summary>
    private static int PrintedPdfs()
    {
        // No PDF folder yet means nothing has been printed, so the count is 0 instead of an
        // exception.
        var folder = Path.Combine(OriginalHome, "PDF");
        return Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
    }
}
