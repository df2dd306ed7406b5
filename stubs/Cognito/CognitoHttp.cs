// Stand-in for the AWS Cognito client packages: posts one JSON 1.1 call to a Cognito service at
// AWS_ENDPOINT_URL (the AWS SDK's own setting) or, without it, at the service's regional address.
using System.Text;
using Amazon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.Runtime;

internal static class CognitoHttp
{
    private static readonly HttpClient httpClient = new();

    public static async Task<JObject> Call(string service, string target, RegionEndpoint region, object body)
    {
        var endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
        var url = string.IsNullOrWhiteSpace(endpoint) ? $"https://{service}.{region.SystemName}.amazonaws.com/" : endpoint;
        var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8);
        content.Headers.ContentType = new("application/x-amz-json-1.1");
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        request.Headers.Add("X-Amz-Target", target);
        using var response = await httpClient.SendAsync(request);
        var json = JObject.Parse(await response.Content.ReadAsStringAsync());
        if (!response.IsSuccessStatusCode)
        {
            throw new AmazonServiceException($"{json["__type"]}: {json["message"] ?? json["Message"]}");
        }

        return json;
    }
}
