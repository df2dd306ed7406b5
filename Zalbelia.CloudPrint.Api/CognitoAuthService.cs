/*
 * Logs this machine into a Cognito user pool with the username and password from cloud_print.json,
 * then turns that login into AWS credentials through an identity pool. Login loads the config on
 * first use and keeps it for later calls, then runs the SRP flow and converts the result into a
 * CognitoAuth with an absolute expiry time. GetTempCredentials reads the config that Login loaded,
 * so it is meant to be called after Login, as the credential store does.
 */
using Newtonsoft.Json;
using Zalbelia.CloudPrint.Model;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using Zalbelia.CloudPrint.Interface;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Api;

public class CognitoAuthService
{
    private readonly CloudPrintRegistrationService cloudPrintRegistrationService;
    private readonly IAppData appData;

    public CognitoAuthService(CloudPrintRegistrationService cloudPrintRegistrationService, IAppData appData)
    {
        this.cloudPrintRegistrationService = cloudPrintRegistrationService;
        this.appData = appData;
    }

    private CloudPrintConfig? _config;

    private CloudPrintConfig? Config
    {
        // Volatile reads and writes let a config stored by one thread be seen by logins on another
        // thread without a lock.
        get => Volatile.Read(ref _config);
        set => Volatile.Write(ref _config, value);
    }

    public async Task<CognitoAuth> Login()
    {
        LoadConfig();
        // The identity provider client uses anonymous credentials because SRP authenticates with
        // the password itself.
        var provider = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), RegionEndpoint.GetBySystemName(this.Config.Region));
        var userPool = new CognitoUserPool(this.Config.UserPool, this.Config.ClientId, provider);
        var user = new CognitoUser(this.Config.Username, this.Config.ClientId, userPool, provider);
        var authRequest = new InitiateSrpAuthRequest
        {
            Password =  this.Config.Password
        };

        var authResponse = await user.StartWithSrpAuthAsync(authRequest);
        
        return this.FromAuthFlowResponse(authResponse);
    }

    public async Task<CognitoAWSCredentials> GetTempCredentials(CognitoAuth auth)
    {
        var credentials = new CognitoAWSCredentials(this.Config?.IdentityPoolId , RegionEndpoint.GetBySystemName(this.Config?.Region));
        credentials.AddLogin(this.Config?.ProviderName(this.Config?.Region), auth.IdToken);

        return credentials;
    }
    
    private CognitoAuth FromAuthFlowResponse(AuthFlowResponse authFlowResponse)
    {
        return new CognitoAuth
        {
            SessionId = authFlowResponse.SessionID,
            AccessToken = authFlowResponse.AuthenticationResult.AccessToken,
            ExpiresIn = DateTime.Now.AddSeconds(authFlowResponse.AuthenticationResult.ExpiresIn.GetValueOrDefault()),
            RefreshToken = authFlowResponse.AuthenticationResult.RefreshToken,
            IdToken = authFlowResponse.AuthenticationResult.IdToken
            
        };
    }

    private void LoadConfig()
    {
        if (this.Config == null)
        {
            cloudPrintRegistrationService.LoadConfig().SelectMany(
                config =>
            {
                this.Config = config;
                return Result.Of(config);
            }).WhenFatal((warnings, errors) =>
            {
                // Any fatal load result, such as a missing file, becomes an exception that fails
                // the login.
                throw new Exception("Unable to load the config file.");
            });
        }
    }
}
