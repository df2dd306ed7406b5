/*
 * CpRegistrationReq sends a token, machine name and AcrobatLocation; CpRegistrationRsp returns the
 * values that match CloudPrintConfig's fields.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class CpRegistrationReq
{
    [JsonProperty("token")]
    public string Token { get; set; }

    [JsonProperty("machineName")]
    public string MachineName { get; set; }

    [JsonProperty("acrobatLocation")]
    public string AcrobatLocation { get; set; }
}

public class CpRegistrationRsp
{
    [JsonProperty("username")]
    public string Username { get; set; }

    [JsonProperty("clientId")]
    public string ClientId { get; set; }

    [JsonProperty("password")]
    public string Password { get; set; }

    [JsonProperty("queueUrl")]
    public string QueueUrl { get; set; }

    [JsonProperty("userPoolId")]
    public string UserPoolId { get; set; }

    [JsonProperty("identityPoolId")]
    public string IdentityPoolId { get; set; }
    
    [JsonProperty("acrobatLocation")]
    public string AcrobatLocation { get; set; }
    
    /// <summary>
    /// Named differently from CloudPrintConfig.UniversalId and UserPool's counterpart userPoolId,
    /// though the types match.
    /// </summary>
    [JsonProperty("printerServiceUniversalId")]
    public Guid PrinterServiceUniversalId { get; set; }

    [JsonProperty("region")]
    public string Region { get; set; }
}
