// Stand-in for AWSSDK.CognitoIdentityProvider: the client only carries its region; the calls are
// made by CognitoUser.
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider
{
    public class AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
    {
        public RegionEndpoint Region { get; } = region;
    }
}

namespace Amazon.CognitoIdentityProvider.Model
{
    public class AuthenticationResultType
    {
        public string AccessToken { get; set; }
        public int? ExpiresIn { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
