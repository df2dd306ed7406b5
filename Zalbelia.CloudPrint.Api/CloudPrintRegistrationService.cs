/*
 * Registers or reinstalls this machine with the cloud print service and manages the
 * cloud_print.json file that holds the login and queue settings it gets back. Register and
 * Reinstall post to the public registration route and, only when the response succeeds, write the
 * returned fields into the config file before passing the response on. LoadConfig reads and checks
 * that file and reports each kind of failure as a fatal result instead of an exception. The file
 * lives in the user profile folder during local testing and in the application directory
 * otherwise.
 */
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;
using Zalbelia.Utils;
using Newtonsoft.Json;

namespace Zalbelia.CloudPrint.Api;

// Used for registration and getting the cloud_print.json config file
// it does not rely on the cloud_print.json file being in place, and it should be able to be called
// during the registration process.
public class CloudPrintRegistrationService
{
    private const string CONFIG_FILE_NAME = "cloud_print.json";
    private readonly CloudPrintPublicApi cloudPrintPublicApi;
    private readonly IAppData appData;

    public CloudPrintRegistrationService(CloudPrintPublicApi cloudPrintPublicApi, IAppData appData)
    {
        this.cloudPrintPublicApi = cloudPrintPublicApi;
        this.appData = appData;
    }

    private const string SERVICE = "public/service-registration";
    /// <summary>
    /// The registration token comes from the install info, and the response returned is the same
    /// object that was written to disk.
    /// </summary>
    public async Task<IResultMonad<CpRegistrationRsp>> Register(InstallInfo installInfo)     
    {
        return (await cloudPrintPublicApi.Post<CpRegistrationRsp, CpRegistrationReq>(SERVICE, new CpRegistrationReq
            {
                Token = installInfo.RegistrationToken,
                MachineName = Environment.MachineName,
                AcrobatLocation = installInfo.AcrobatLocation

            }, "register"))
            .SelectMany((CpRegistrationRsp config) =>
            {
                // This runs only on success, so a failed registration leaves any existing config
                // file as it was.
                WriteConfigFile(config);
                return Result.Of(config);
            });
    }
    
    public async Task<IResultMonad<CpRegistrationRsp>> Reinstall(InstallInfo installInfo)     
    {
        return (await cloudPrintPublicApi.Post<CpRegistrationRsp, CpRegistrationReq>(SERVICE, new CpRegistrationReq
            {
                Token = installInfo.RegistrationToken,
                MachineName = Environment.MachineName,
                AcrobatLocation = ""
            }, "reinstall"))
            .SelectMany((CpRegistrationRsp config) =>
            {
                WriteConfigFile(config);
                return Result.Of(config);
            });
    }
    
    /// <summary>
    /// This is the same check as IsConfigured: it is true whenever the file exists, whether or not
    /// its contents are valid.
    /// </summary>
    public bool HasBeenConfigured()
    {
        var configPath = CreateConfigPath();
        return File.Exists(configPath);
    }
    

    public IResultMonad<CloudPrintConfig> LoadConfig()
    {
        try
        {
            var configPath = CreateConfigPath();
            if (File.Exists(configPath))
            {
                // A file holding only "null" deserializes to null and yields UnableToParse.
                var config = JsonConvert.DeserializeObject<CloudPrintConfig>(File.ReadAllText(configPath));
                if (config == null)
                {
                    return Result.Fatal<CloudPrintConfig>(new List<BaseMessage>{new("UnableToParse")});
                }

                // IsValid lists the missing fields, and each one becomes its own FieldMissing
                // message carrying the field name.
                if (!config.IsValid(out var list))
                {
                    return Result.Fatal<CloudPrintConfig>(list.Select(s => new BaseMessage("FieldMissing", s)).ToList());
                }
  
                return Result.Of(config);
            }
            
            return Result.Fatal<CloudPrintConfig>(new List<BaseMessage>{new("ConfigNotFound")});
        }catch(Exception e)
        {
            // Read and parse failures, such as a locked file or malformed JSON, come back as
            // ErrorLoadingFile with the full exception text.
            return Result.Fatal<CloudPrintConfig>(new List<BaseMessage>{new("ErrorLoadingFile",e.ToString())});
        }
    }

    public void UpdateConfig(CloudPrintConfig cloudPrintConfig)
    {
        // Overwrites the whole file with the serialized config.
        var configJson = JsonConvert.SerializeObject(cloudPrintConfig);

        var configPath = CreateConfigPath();
        File.WriteAllText(configPath, configJson);
    }
    
    public bool IsConfigured
    {
        get
        {
            var configFile = CreateConfigPath();
            return File.Exists(configFile);
        }
    }

    private void WriteConfigFile(CpRegistrationRsp config)
    {
        // Response fields map to config names; UserPoolId becomes UserPool and
        // PrinterServiceUniversalId becomes UniversalId.
        var cloudPrintConfig = new CloudPrintConfig
        {
            Password = config.Password,
            Username = config.Username,
            ClientId = config.ClientId,
            QueueUrl = config.QueueUrl,
            UserPool = config.UserPoolId,
            IdentityPoolId = config.IdentityPoolId,
            AcrobatLocation = config.AcrobatLocation,
            UniversalId = config.PrinterServiceUniversalId,
            Region = config.Region
        };
        UpdateConfig(cloudPrintConfig);
    }
    
    private string CreateConfigPath()
    {
        var configPath = GetConfigDirectory();
        return $"{configPath}{Path.DirectorySeparatorChar}{CONFIG_FILE_NAME}";
    }
    
    private string GetConfigDirectory()
    {
        if (appData.IsLocalTesting)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }
        else
        {
            return GetInstalledDirectory();
        }
    }

    public string GetInstalledDirectory()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }
}
