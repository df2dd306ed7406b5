/*
 * Caches one Cognito login together with the temporary IAM credentials made from it, and hands out
 * either part on demand. Both getters read the same ExpiringValue, so the token and the IAM
 * credentials always come from the same load, and Expire drops them together so the next call runs
 * Load again. Load logs in through CognitoAuthService and then exchanges that login for
 * credentials, so a failure in either step fails the whole load, and ExceptionHandler logs it.
 */
using Amazon.Runtime;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;
using Microsoft.Extensions.Logging;

namespace Zalbelia.CloudPrint.Api
{
    public class CloudPrintCredentialStore
    {
        private class CognitoCreds
        {
            public CognitoAuth Auth { get; }

            public ImmutableCredentials Credentials { get; }

            public CognitoCreds(CognitoAuth auth, ImmutableCredentials credentials)
            {
                Auth = auth;
                Credentials = credentials;
            }
        }

        private readonly ExpiringValue<CognitoCreds> cognitoCreds;

        private readonly CognitoAuthService cognitoAuthService;
        private readonly ILogger<CloudPrintCredentialStore> logger;

        public CloudPrintCredentialStore(CognitoAuthService cognitoAuthService, ILogger<CloudPrintCredentialStore> logger)
        {
            this.cognitoAuthService = cognitoAuthService;
            cognitoCreds = new ExpiringValue<CognitoCreds>(Load, ExceptionHandler, new RetryIntervalExponentialBackoff(TimeSpan.FromMinutes(2)), TimeSpan.FromMinutes(2));
            this.logger = logger;
        }

        public void Expire()
        {
            cognitoCreds.Expire();
        }

        public async Task<CognitoAuth> GetCognitoAuth()
        {
            return (await cognitoCreds.Get()).Auth;
        }

        public async Task<ImmutableCredentials> GetIamCreds()
        {
            return (await cognitoCreds.Get()).Credentials;
        }

        private async Task<(CognitoCreds, DateTime)> Load()
        {
            var cognitoAuth = await cognitoAuthService.Login();
            var credentials = (await cognitoAuthService.GetTempCredentials(cognitoAuth))?.GetCredentials();
            if (credentials is null)
                throw new Exception("Unable to get the cognito credentials");

            // The pair is cached until five minutes before the token's own expiry, so an hour-long
            // token is reused for 55 minutes before a fresh login.
            return (new CognitoCreds(cognitoAuth, credentials), cognitoAuth.ExpiresIn.AddMinutes(-5));
        }

        private void ExceptionHandler(Exception exception)
        {
            logger.LogError(exception, "ErrorLoadingCredentials");
        }
    }
}
