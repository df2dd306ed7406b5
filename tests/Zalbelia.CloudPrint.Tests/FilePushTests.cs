/*
 * Runs the file push path against moto, reached through AWS_ENDPOINT_URL, and the print-service
 * calls recorded by StandIns. The main test points directory maps at temporary folders and starts
 * FilePushWorkerService in a test host. It waits until each file has been uploaded to S3,
 * registered through a print-service call and deleted, then adds a folder at run time through the
 * message router. The other tests cover the S3 helper's missing-file check, where the bucket name
 * comes from, and the integer GlobalDbId claim that S3ConnectionService needs from the Cognito
 * user.
 */
using Amazon.S3;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Zalbelia.CloudPrint.Messaging;
using Zalbelia.CloudPrint.Windows.Service;
using Zalbelia.CloudPrint.Windows.Service.Services;
using static Zalbelia.CloudPrint.Tests.StandIns;

namespace Zalbelia.CloudPrint.Tests;

public class FilePushTests
{
    private static AmazonS3Client S3() => new("test", "test", new AmazonS3Config { RegionEndpoint = Amazon.RegionEndpoint.USEast2 });

    [Fact]
    public async Task FilesInAMappedFolderAreUploadedRegisteredAndRemoved()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var (mapId, missingMapId) = (Guid.NewGuid(), Guid.NewGuid());
        // The first map points at a folder that does not exist, and the second map must still be
        // pushed.
        EditData(data => data["filePushDirectoryMaps"] = JArray.FromObject(new[]
        {
            new { universalId = missingMapId, name = "gone", localDirectoryPath = "/no/such/folder" },
            new { universalId = mapId, name = "scans", localDirectoryPath = folder }
        }));
        File.WriteAllText(Path.Combine(folder, "one.txt"), "first");
        File.WriteAllText(Path.Combine(folder, "two.pdf"), "second");
        // Sets the bucket for the uploads; the finally clears it again so other tests don't see
        // it.
        Environment.SetEnvironmentVariable("CLOUD_PRINT_BUCKET", "cloud-print");
        using var host = Host();
        // ActivatorUtilities fills the worker's constructor from the host's services.
        var worker = ActivatorUtilities.CreateInstance<FilePushWorkerService>(host.Services);
        // A 1 s interval keeps the waits short.
        worker.PushInterval = TimeSpan.FromSeconds(1);
        await worker.StartAsync(CancellationToken.None);
        try
        {
            // An empty folder means both files were handled and deleted.
            Eventually(() => Directory.GetFiles(folder).Length == 0, "the folder to be emptied");

            // Keeps only the calls for the existing map.
            var jobs = Calls("print-service/file-push-job").Where(call => (Guid)call["filePushDirectoryMap"]! == mapId).ToList();
            Assert.Equal(["one.txt", "two.pdf"], jobs.Select(job => (string)job["fileNameAndExtension"]!).Order());
            var upload = jobs.Single(job => (string)job["fileNameAndExtension"]! == "one.txt");
            // The storage path is the bucket name and a slash, followed by the object key.
            var key = ((string)upload["fileStoragePath"]!)["cloud-print/".Length..];
            // The key is 42, a slash, a 36-character GUID and the original extension.
            Assert.Matches(@"^42/[0-9a-f-]{36}\.txt$", key);
            using var s3 = S3();
            // Reading the object back proves that the content reached S3, not just the call.
            using var reader = new StreamReader((await s3.GetObjectAsync("cloud-print", key)).ResponseStream);
            Assert.Equal("first", await reader.ReadToEndAsync());

            // A second folder comes with a FilePushChangeJob message, and is pushed without a restart.
            var second = Directory.CreateTempSubdirectory().FullName;
            EditData(data => ((JArray)data["filePushDirectoryMaps"]!).Add(JObject.FromObject(
                new { universalId = Guid.NewGuid(), name = "more", localDirectoryPath = second })));
            await host.Services.GetRequiredService<MessageRouter>().Route(new Model.Messaging.FilePushJobChangeReq
                { Id = "change", MessageType = Model.Messaging.MessageType.FilePushChangeJob });
            // A unique file name lets WaitForCall match only this file's call.
            var third = $"three-{Guid.NewGuid()}.txt";
            File.WriteAllText(Path.Combine(second, third), "third");
            WaitForCall("print-service/file-push-job", call => (string)call["fileNameAndExtension"]! == third);
        }
        finally
        {
            await worker.StopAsync(CancellationToken.None);
            Environment.SetEnvironmentVariable("CLOUD_PRINT_BUCKET", null);
        }
    }

    [Fact]
    public async Task S3HelperRefusesAMissingFile()
    {
        var helper = new S3Helper(S3(), "cloud-print", 42);

        // A missing path fails with a plain Exception carrying this message.
        Assert.Equal("File not found.", (await Assert.ThrowsAsync<Exception>(() => helper.UploadDocument("/no/such/file.pdf"))).Message);
    }

    [Fact]
    public void BucketSettingFallsBackToTheEnvironmentsBucket()
    {
        // Without CLOUD_PRINT_BUCKET the bucket name is an S3 ARN in us-east-2.
        Assert.StartsWith("arn:aws:s3:us-east-2:", new AppData("local", false).BucketName);
        Environment.SetEnvironmentVariable("CLOUD_PRINT_BUCKET", "cloud-print");
        try
        {
            // The environment setting replaces that default.
            Assert.Equal("cloud-print", new AppData("local", false).BucketName);
        }
        finally
        {
            Environment.SetEnvironmentVariable("CLOUD_PRINT_BUCKET", null);
        }
    }

    /// <summary>A user of the registered pool made in moto with the given GlobalDbId attribute, if any.</summary>
    private static async Task<(string Username, string Password)> PoolUser(string? globalDbId)
    {
        using var http = new HttpClient();
        // Posts one user pool call in the JSON 1.1 protocol, and fails the test with the response
        // body if it is rejected.
        async Task Call(string target, object body)
        {
            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body));
            content.Headers.ContentType = new("application/x-amz-json-1.1");
            using var request = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL")) { Content = content };
            // The target names the user pool operation. The Authorization header that follows is
            // added without validation, so HttpClient sends it as written.
            request.Headers.Add("X-Amz-Target", $"AWSCognitoIdentityProviderService.{target}");
            // moto takes the region from the credential scope
            request.Headers.TryAddWithoutValidation("Authorization",
                "AWS4-HMAC-SHA256 Credential=test/20260101/us-east-2/cognito-idp/aws4_request, SignedHeaders=host, Signature=0");
            var response = await http.SendAsync(request);
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        }

        // A GUID makes each user new in the shared pool. The password begins with an upper case
        // letter, a lower case letter, a digit and a symbol.
        var (pool, username, password) = ((string)Registered["UserPool"]!, $"user-{Guid.NewGuid()}", "Pw1!" + Guid.NewGuid());
        // With no id, the user gets no custom:GlobalDbId attribute at all.
        var attributes = globalDbId is null ? [] : new[] { new { Name = "custom:GlobalDbId", Value = globalDbId } };
        // SUPPRESS creates the user without sending an invitation.
        await Call("AdminCreateUser", new { UserPoolId = pool, Username = username, MessageAction = "SUPPRESS", UserAttributes = attributes });
        // A permanent password lets the user sign in without being asked to change it.
        await Call("AdminSetUserPassword", new { UserPoolId = pool, Username = username, Password = password, Permanent = true });
        return (username, password);
    }

    [Theory]
    [InlineData(null, "Unable to get the GlobalDbId")]
    [InlineData("north", "GlobalDbId is not a valid integer")]
    public async Task S3ConnectionNeedsAnIntegerGlobalDbIdClaim(string? globalDbId, string error)
    {
        using var host = Host();
        var (username, password) = await PoolUser(globalDbId);
        // A copy of the registered config, given this user's sign-in and written to ConfigFile.
        var config = (JObject)Registered.DeepClone();
        config["Username"] = username;
        config["Password"] = password;
        File.WriteAllText(ConfigFile, config.ToString());
        try
        {
            var connection = host.Services.GetRequiredService<S3ConnectionService>();

            // Creating the client fails with the message for this case: either no claim, or a
            // claim that is not an integer.
            Assert.Equal(error, (await Assert.ThrowsAsync<Exception>(() => connection.CreateClient("cloud-print"))).Message);
        }
        finally
        {
            _ = Registered;
        }
    }
}
