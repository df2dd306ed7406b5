/*
 * Carries a required registration token and an optional AcrobatLocation under camelCase JSON keys.
 */
namespace Zalbelia.CloudPrint.Model;

using Newtonsoft.Json;

public class InstallInfo
{
    [JsonProperty("registrationToken")]
    public required string RegistrationToken { get; set; }

    [JsonProperty("acrobatLocation")]
    public string AcrobatLocation { get; set; }
}
