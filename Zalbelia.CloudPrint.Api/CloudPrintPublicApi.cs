/*
 * Posts JSON to the cloud print API without any authentication header, for calls such as
 * registration that run before credentials exist. The URL is the configured base, the service path
 * and an optional action, and the response is turned into a result monad.
 */
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;
using Zalbelia.Utils;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Zalbelia.CloudPrint.Api
{
    public class CloudPrintPublicApi
    {
        HttpClient httpClient = new HttpClient();
        private readonly IAppData appData;

        public CloudPrintPublicApi(IAppData appData)
        {
            this.appData = appData;
        }

        /// <summary>
        /// The type arguments take the response first and the body second, the reverse of
        /// CloudPrintCognitoApi.Post.
        /// </summary>
        public async Task<IResultMonad<T>> Post<T, TBody>(string service, TBody body, string action)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body),
                Encoding.UTF8,
                "application/json");
            AddHeaders(content);

            var url = CreateUrl(service, action);
            return await (await httpClient.PostAsync(url, content)).ResultMonad<T>();
        }

        private HttpContent CreateJsonContent<TBody>(TBody body)
        {
            return new StringContent(JsonConvert.SerializeObject(body),
                Encoding.UTF8,
                "application/json");
        }

        private void AddHeaders(HttpContent content)
        {
        }

        private string CreateUrl(string service, string? action)
        {
            // For example, service "public/service-registration" with action "register" gives
            // {CloudPrintApi}/public/service-registration/register.
            var baseUri = appData.CloudPrintApi + "/" + service;
            return string.IsNullOrWhiteSpace(action) ? baseUri : baseUri + "/" + action;
        }
    }
}
