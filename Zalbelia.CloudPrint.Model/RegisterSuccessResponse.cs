/*
 * Has no members, so Newtonsoft writes it as an empty JSON object.
 */
namespace Zalbelia.CloudPrint.Model;

public class RegisterSuccessResponse {
}
