/*
 * Sends authenticated JSON requests to the print-service routes of the cloud print API. Each Post
 * or Get builds its URL from the configured base address, asks the credential store for the
 * current Cognito login, attaches that login's ID token as a header and turns the HTTP response
 * into a result monad. The token comes from the store's cached value, so requests reuse it until
 * the store loads a new one.
 */
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;

namespace Zalbelia.CloudPrint.Api
{
    public class CloudPrintCognitoApi
    {
        HttpClient httpClient = new HttpClient();
        private readonly IAppData appData;
        private readonly CloudPrintCredentialStore cloudPrintCredentialStore;

        public CloudPrintCognitoApi(IAppData appData, CloudPrintCredentialStore cloudPrintCredentialStore)
        {
            this.appData = appData;
            this.cloudPrintCredentialStore = cloudPrintCredentialStore;
        }

        public async Task<IResultMonad<TR>> Post<TBody, TR>(string service, TBody body, string? action = null)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body),
                        Encoding.UTF8,
                        "application/json");
            // Post puts the header on the content headers, while Get puts it on the request; in
            // both cases awaiting the store may trigger a login first.
            await AddHeaders(content.Headers);
            var url = CreateUrl(service, action);
            return await (await httpClient.PostAsync(url, content)).ResultMonad<TR>();
        }
        
        public async Task<IResultMonad<TR>> Get<TR>(string service, string? action = null)
        {
            using var requestMessage = new HttpRequestMessage(HttpMethod.Get, CreateUrl(service, action));
            await AddHeaders(requestMessage.Headers);
            return await (await httpClient.SendAsync(requestMessage)).ResultMonad<TR>();
        }

        private async Task AddHeaders(HttpHeaders headers)
        {
            var cognitoAuth = await cloudPrintCredentialStore.GetCognitoAuth();
            headers.Add("X-Authorization-Cognito", cognitoAuth.IdToken);
        }

        private string CreateUrl(string service, string? action)
        {
            // For example, service "log" with no action gives {CloudPrintApi}/print-service/log; a
            // blank or whitespace action is dropped rather than leaving a trailing slash.
            var baseUri = appData.CloudPrintApi + "/print-service/" + service;
            return string.IsNullOrWhiteSpace(action) ? baseUri : baseUri + "/" + action;
        }
    }
}
