// Stand-in for AWSSDK.CognitoIdentity: temporary AWS credentials from an identity pool through
// cognito-identity GetId and GetCredentialsForIdentity.
using Amazon.Runtime;

namespace Amazon.CognitoIdentity;

public class CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) : AWSCredentials
{
    private readonly Dictionary<string, string> logins = new();

    public void AddLogin(string providerName, string token)
    {
        logins[providerName] = token;
    }

    public override ImmutableCredentials GetCredentials() => GetCredentialsAsync().GetAwaiter().GetResult();

    /// <summary>
    /// Calls GetId and GetCredentialsForIdentity on every call here, unlike the AWS SDK, which
    /// caches credentials until near expiry.
    /// </summary>
    public override async Task<ImmutableCredentials> GetCredentialsAsync()
    {
        var id = await CognitoHttp.Call("cognito-identity", "AWSCognitoIdentityService.GetId", region,
            new { IdentityPoolId = identityPoolId, Logins = logins });
        var response = await CognitoHttp.Call("cognito-identity", "AWSCognitoIdentityService.GetCredentialsForIdentity",
            region, new { IdentityId = (string)id["IdentityId"], Logins = logins });
        var credentials = response["Credentials"]!;
        return new ImmutableCredentials((string)credentials["AccessKeyId"], (string)credentials["SecretKey"],
            (string)credentials["SessionToken"]);
    }
}
