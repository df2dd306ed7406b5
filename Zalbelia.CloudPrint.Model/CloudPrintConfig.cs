/*
 * Holds the settings a print-machine service needs to sign in and poll its queue: credentials,
 * queue address, user and identity pools, region and the service's Guid. IsValid checks the
 * required strings before use, and ProviderName builds the Cognito user-pool provider name from a
 * region and UserPool.
 */
namespace Zalbelia.CloudPrint.Model;

public class CloudPrintConfig
{
    public string Username { get; set; }
    public string ClientId { get; set; }
    public string Password { get; set; }
    public string QueueUrl { get; set; }
    public string UserPool { get; set; }
    public string IdentityPoolId { get; set; }
    public string AcrobatLocation { get; set; }
    public Guid UniversalId { get; set; }
    public string Region { get; set; }

    /// <summary>
    /// Always creates a new list, so the caller gets an empty list when the config is valid;
    /// whitespace-only values count as missing. Example: with Password and Region blank, it returns
    /// false and the list holds "Password is missing" then "Region is missing", in the order of the
    /// checks below.
    /// </summary>
    public bool IsValid(out List<string> missingValue) {
        missingValue = new List<string>(0);

        if (string.IsNullOrWhiteSpace(Username)) {
            missingValue.Add("Username is missing");
        }

        if (string.IsNullOrWhiteSpace(ClientId)) {
            missingValue.Add("ClientId is missing");
        }

        if (string.IsNullOrWhiteSpace(Password)) {
            missingValue.Add("Password is missing");
        }

        if (string.IsNullOrWhiteSpace(QueueUrl)) {
            missingValue.Add("QueueUrl is missing");
        }

        if (string.IsNullOrWhiteSpace(IdentityPoolId)) {
            missingValue.Add("IdentityPoolId is missing");
        }

        if (string.IsNullOrWhiteSpace(Region)) {
            missingValue.Add("Region is missing");
        }

        return missingValue.Count == 0;
    }

    /// <summary>
    /// Uses the region argument, not the Region property, for the host part and appends UserPool as
    /// the path, so an empty UserPool leaves the string ending in a slash.
    /// </summary>
    public string ProviderName(string region) {
        return $"cognito-idp.{region}.amazonaws.com/{UserPool}";
    }
}
