/*
 * Tests registration. The registration process answers and writes the config file, and the local
 * listener has routes and a lifetime tied to heartbeats. The registered config is used to sign in
 * with Cognito and reach AWS and SQS. URI routing, config validation and AppData environment
 * settings are tested on their own, as are the fatal results LoadConfig returns for broken config
 * files. Tests that overwrite or delete ConfigFile rewrite it from Registered in a finally block,
 * so later tests still find a valid config.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Messaging;
using Zalbelia.CloudPrint.Model;
using Zalbelia.CloudPrint.Windows.Service.Services;
using Zalbelia.DataStructure;
using static Zalbelia.CloudPrint.Tests.StandIns;

namespace Zalbelia.CloudPrint.Tests;

public class RegistrationTests
{
    [Theory]
    [InlineData("register")]
    [InlineData("reinstall")]
    public void KnownTokenWritesTheConfigAnswersSuccessAndExits(string action)
    {
        var (answer, exited, config) = Register(action, "token-acme");

        Assert.Equal(0, (int)answer["type"]!);
        Assert.True(exited);
        Assert.NotNull(config);
        Assert.StartsWith("http://127.0.0.1:5000/", (string)config["QueueUrl"]!);
        Assert.False(string.IsNullOrEmpty((string)config["Password"]!));
    }

    [Fact]
    public async Task ListenerAnswersRefusesAndKeepsRunningUntilTheHeartbeatsStop()
    {
        // Deleting the config first lets the later check show that none of these requests wrote
        // one.
        File.Delete(ConfigFile);
        using var service = StartService("local", "--register");
        WaitForListener();

        // An unknown token answers with type 1 and an InvalidRegistrationToken error.
        var unknown = await Listener(HttpMethod.Post, "register", "{\"registrationToken\":\"nobody\"}");
        Assert.Equal(1, (int)unknown!["type"]!);
        Assert.Equal("InvalidRegistrationToken", (string)unknown["errors"]![0]!["type"]!);
        // An empty reinstall body is refused as InvalidBody.
        Assert.Equal("InvalidBody", (string)(await Listener(HttpMethod.Post, "reinstall", ""))!["errors"]![0]!["type"]!);
        // A heartbeat from a foreign origin is answered with 403.
        Assert.Equal(403, (int)(await Listener(HttpMethod.Get, "heartbeat", origin: "http://elsewhere.example"))!);
        Assert.Equal("AdobeNotFound", (string)(await Listener(HttpMethod.Get, "acrobat-location"))!["errors"]![0]!["type"]!);
        // The service's own dll is accepted as an existing location, and a path that does not
        // exist is refused as InvalidLocation.
        Assert.True((bool)(await Listener(HttpMethod.Post, "check-acrobat-location", $"{{\"location\":\"{ServiceDll}\"}}"))!["value"]!["value"]!);
        Assert.Equal("InvalidLocation",
            (string)(await Listener(HttpMethod.Post, "check-acrobat-location", "{\"location\":\"/no/acrobat\"}"))!["errors"]![0]!["type"]!);
        // Refused requests leave no config behind, and the listener is still running.
        Assert.False(File.Exists(ConfigFile));
        Assert.False(service.HasExited);

        // After a heartbeat the listener lives 5 s past the last one.
        Assert.Equal("success", (string)(await Listener(HttpMethod.Get, "heartbeat"))!);
        // The process is given up to 15 s to exit and must exit with code 255.
        Assert.True(service.WaitForExit(15000));
        Assert.Equal(255, service.ExitCode);
    }

    [Fact]
    public async Task RegisteredServiceSignsInWithCognitoAndGetsAwsCredentials()
    {
        _ = Registered;
        using var host = Host();
        var store = host.Services.GetRequiredService<CloudPrintCredentialStore>();

        var auth = await store.GetCognitoAuth();
        var credentials = await store.GetIamCreds();
        // CreateClient yields a result; Unwrap throws unless it holds a client.
        var queue = await host.Services.GetRequiredService<SqsConnectionService>().CreateClient().Unwrap();

        // A JWT has three dot-separated parts: header, payload and signature.
        Assert.Equal(3, auth.IdToken.Split('.').Length);
        Assert.False(string.IsNullOrEmpty(credentials.AccessKey));
        Assert.NotNull(await queue.Receive(CancellationToken.None));
    }

    [Fact]
    public void SignInWithAWrongPasswordFails()
    {
        using var host = Host();
        var config = JObject.Parse(File.ReadAllText(ConfigFile));
        // The wrong password is written into the config, so Login must be refused by Cognito.
        config["Password"] = "Wrong1!password";
        File.WriteAllText(ConfigFile, config.ToString());
        try
        {
            // .Result wraps the failure in an AggregateException, hence ThrowsAny and the search
            // in the full exception text.
            var error = Assert.ThrowsAny<Exception>(() => host.Services.GetRequiredService<CognitoAuthService>().Login().Result);
            Assert.Contains("NotAuthorizedException", error.ToString());
        }
        finally
        {
            // Rewrites the registered config so later tests can sign in again.
            File.WriteAllText(ConfigFile, Registered.ToString());
        }
    }

    [Theory]
    [InlineData("http://localhost:8085/register", ParseRegisterUriType.Register)]
    [InlineData("http://localhost:8085/reinstall/x", ParseRegisterUriType.Reinstall)]
    [InlineData("http://localhost:8085/acrobat-location", ParseRegisterUriType.AcrobatLocation)]
    [InlineData("http://localhost:8085/check-acrobat-location", ParseRegisterUriType.CheckAcrobatLocation)]
    [InlineData("http://localhost:8085/heartbeat", ParseRegisterUriType.Heartbeat)]
    [InlineData("http://localhost:8085/other", ParseRegisterUriType.Unknown)]
    public void ParseRegisterUriFindsTheRoute(string uri, ParseRegisterUriType type)
    {
        // The first path segment picks the route; the extra /x after reinstall does not change it,
        // and an unknown segment gives Unknown.
        Assert.Equal(type, ParseRegisterUri.Parse(new Uri(uri)).ParseRegisterUriType);
    }

    [Fact]
    public void ParseRegisterUriRefusesTheRootAndKeepsTheParameters()
    {
        // The root path has no route segment and throws.
        Assert.Throws<InvalidRegisterUriException>(() => ParseRegisterUri.Parse(new Uri("http://localhost:8085/")));
        // The segments after the route are kept as parameters, trailing slash included, so
        // /register/a/b gives "a/" and "b".
        Assert.Equal(["a/", "b"], ParseRegisterUri.Parse(new Uri("http://localhost:8085/register/a/b")).Param);
    }

    [Fact]
    public void ConfigIsValidNamesEveryMissingField()
    {
        // Region holds only a space and counts as missing, like the unset ClientId, QueueUrl and
        // IdentityPoolId.
        var config = new CloudPrintConfig { Username = "u", Password = "p", Region = " " };

        Assert.False(config.IsValid(out var missing));
        // Every missing field is named, in this order.
        Assert.Equal(["ClientId is missing", "QueueUrl is missing", "IdentityPoolId is missing", "Region is missing"], missing);
    }

    [Fact]
    public void AppDataTakesTheEnvironmentsConfigAndProdWhenEmpty()
    {
        var local = new AppData("LOCAL", true);
        Assert.Equal("http://localhost:3333/api", local.CloudPrintApi);
        Assert.Equal("localhost", local.RegistrationDomain);
        Assert.True(local.Register);
        // An empty environment falls back to the prod settings, and an unknown one throws with
        // this message.
        Assert.Equal("prod-cloud-print-ui.printhub.example", new AppData("", false).RegistrationDomain);
        Assert.Equal("Unable to load the configuration.", Assert.Throws<Exception>(() => new AppData("mars", false)).Message);
    }

    [Theory]
    [InlineData(null, "ConfigNotFound")]
    [InlineData("null", "UnableToParse")]
    [InlineData("{\"Username\":\"u\"}", "FieldMissing")]
    [InlineData("{not json", "ErrorLoadingFile")]
    public void LoadConfigAnswersFatalForEachBrokenConfig(string? content, string error)
    {
        _ = Registered;
        try
        {
            // With content null no file exists, giving ConfigNotFound; "null" parses to no object,
            // giving UnableToParse; a config with only Username gives FieldMissing; invalid JSON
            // gives ErrorLoadingFile.
            File.Delete(ConfigFile);
            if (content is not null) File.WriteAllText(ConfigFile, content);
            var service = new CloudPrintRegistrationService(new CloudPrintPublicApi(new AppData("local", false)), new AppData("local", false));

            // LoadConfig answers with an error result instead of throwing, and its first error
            // names the case.
            var result = Assert.IsAssignableFrom<IResultError<CloudPrintConfig>>(service.LoadConfig());
            Assert.Equal(error, result.Errors[0].Type);
        }
        finally
        {
            File.WriteAllText(ConfigFile, Registered.ToString());
        }
    }
}
