// Stand-in for Amazon.Extensions.CognitoAuthentication: signs the user in with the password through
// cognito-idp InitiateAuth (USER_PASSWORD_AUTH) instead of the SRP exchange.
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;

namespace Amazon.Extensions.CognitoAuthentication;

/// <summary>
/// The pool ignores its arguments and has no members here, unlike the library's CognitoUserPool,
/// which exposes its pool and client ids.
/// </summary>
public class CognitoUserPool(string poolId, string clientId, AmazonCognitoIdentityProviderClient provider);

public class InitiateSrpAuthRequest
{
    public string Password { get; set; }
}

public class AuthFlowResponse
{
    public string SessionID { get; set; }
    public AuthenticationResultType AuthenticationResult { get; set; }
}

public class CognitoUser(string userId, string clientId, CognitoUserPool pool, AmazonCognitoIdentityProviderClient provider)
{
    public async Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest srpRequest)
    {
        var response = await CognitoHttp.Call("cognito-idp", "AWSCognitoIdentityProviderService.InitiateAuth",
            provider.Region, new
            {
                AuthFlow = "USER_PASSWORD_AUTH",
                ClientId = clientId,
                AuthParameters = new Dictionary<string, string> { ["USERNAME"] = userId, ["PASSWORD"] = srpRequest.Password }
            });
        return new AuthFlowResponse
        {
            SessionID = (string)response["Session"],
            AuthenticationResult = response["AuthenticationResult"]?.ToObject<AuthenticationResultType>()
        };
    }
}
