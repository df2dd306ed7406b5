using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Windows.Service;
using Zalbelia.CloudPrint.Windows.Service.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalbelia.CloudPrint.Tests;

/// <summary>
/// What the tests share: the stand-ins that stubs/start.sh starts (moto at AWS_ENDPOINT_URL, the cloud API
/// stand-in on localhost:3333 reading CLOUD_DATA, CUPS), a HOME of their own for cloud_print.json, the
/// service run as the program runs it, and a registration made once through the real listener.
/// </summary>
public static class StandIns
{
    public const string Api = "http://localhost:3333";
    public static readonly string Home = Path.Combine(Path.GetTempPath(), $"zalbelia-tests-{Environment.ProcessId}");
    private static readonly HttpClient http = new();
    private static readonly Lazy<JObject> registration = new(() => Register("register", "token-acme").Config!);

    /// <summary>HOME as the tests found it, where cups-pdf writes the printed files (~/PDF).</summary>
    public static string OriginalHome { get; private set; } = "";

    [ModuleInitializer]
    internal static void UseOwnHome()
    {
        OriginalHome = Environment.GetEnvironmentVariable("HOME") ?? "/root";
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("HOME", Home);
        if (Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL") is null)
        {
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", "http://127.0.0.1:5000");
        }
    }

    /// <summary>The cloud_print.json of a registration made once for the whole run, put back in HOME.</summary>
    public static JObject Registered
    {
        get
        {
            File.WriteAllText(ConfigFile, registration.Value.ToString());
            return registration.Value;
        }
    }

    public static string ServiceDll => typeof(SqsWorkerService).Assembly.Location;

    /// <summary>Starts the service as its users do: dotnet Zalbelia.CloudPrint.Windows.Service.dll args.</summary>
    public static Process StartService(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(ServiceDll);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["HOME"] = Home;
        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    /// <summary>
    /// Runs the service with --register and posts the token to the listener as the install page does; returns the
    /// answer, whether the process exited, and the config file then in HOME.
    /// </summary>
    public static (JObject Answer, bool Exited, JObject? Config) Register(string action, string token)
    {
        File.Delete(ConfigFile);
        using var service = StartService("local", "--register");
        try
        {
            WaitForListener();
            var answer = (JObject)Listener(HttpMethod.Post, action, JsonConvert.SerializeObject(new { registrationToken = token })).Result!;
            var exited = service.WaitForExit(15000) && service.ExitCode == 0;
            return (answer, exited, File.Exists(ConfigFile) ? JObject.Parse(File.ReadAllText(ConfigFile)) : null);
        }
        finally
        {
            if (!service.HasExited) service.Kill();
        }
    }

    public static string ConfigFile => Path.Combine(Home, "cloud_print.json");

    public static void WaitForListener()
    {
        Eventually(() => Listener(HttpMethod.Get, "heartbeat").Result is not null, "the register listener to answer");
    }

    /// <summary>
    /// A call to the register listener with the install page's Origin: its JSON, or its status code when it answers
    /// with no body; null when it gives no answer in 3 s.
    /// </summary>
    public static async Task<JToken?> Listener(HttpMethod method, string path, string? body = null, string origin = "http://localhost")
    {
        using var request = new HttpRequestMessage(method, $"http://localhost:8085/{path}");
        request.Headers.Add("Origin", origin);
        if (body is not null) request.Content = new StringContent(body);
        try
        {
            using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            var response = await http.SendAsync(request, cancel.Token);
            var answer = await response.Content.ReadAsStringAsync();
            return answer.Length > 0 ? JToken.Parse(answer) : (int)response.StatusCode;
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            return null;
        }
    }

    /// <summary>The program's own host and services, as Program.cs joins them, for env local.</summary>
    public static IHost Host()
    {
        _ = Registered;
        var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder();
        builder.Services.AddSingleton<IAppData>(new AppData("local", false));
        SetupCommonServices.Setup(builder.Services);
        var host = builder.Build();
        host.Services.RegisterHandlers();
        return host;
    }

    /// <summary>The calls the API stand-in received to a path (under /api), with their JSON bodies.</summary>
    public static List<JToken> Calls(string path)
    {
        var calls = JArray.Parse(http.GetStringAsync($"{Api}/stub/calls").Result);
        return calls.Where(call => (string)call["path"]! == $"/api/{path}")
            .Select(call => (string)call["body"]! is { Length: > 0 } body ? JToken.Parse(body) : new JObject())
            .ToList();
    }

    public static JToken WaitForCall(string path, Func<JToken, bool> match, int seconds = 20)
    {
        JToken? found = null;
        Eventually(() => (found = Calls(path).FirstOrDefault(match)) is not null, $"a call to {path}", seconds);
        return found!;
    }

    public static void Eventually(Func<bool> condition, string what, int seconds = 20)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!condition())
        {
            if (stopwatch.Elapsed > TimeSpan.FromSeconds(seconds)) throw new TimeoutException($"Waited {seconds} s for {what}");
            Thread.Sleep(200);
        }
    }

    /// <summary>Changes the API stand-in's data file (CLOUD_DATA), which it reads on every call.</summary>
    public static void EditData(Action<JObject> edit)
    {
        var file = Environment.GetEnvironmentVariable("CLOUD_DATA")
                   ?? throw new InvalidOperationException("CLOUD_DATA must name the data file the API stand-in was started with");
        var data = JObject.Parse(File.ReadAllText(file));
        edit(data);
        File.WriteAllText(file, data.ToString());
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
