/*
 * Holds an authentication session: session id, refresh, access and ID tokens, and ExpiresIn as a
 * DateTime point rather than a duration.
 */
namespace Zalbelia.CloudPrint.Model;
using System;

public class CognitoAuth
{
   public string SessionId { get; set; }
   public string RefreshToken { get; set; }
   public DateTime ExpiresIn { get; set; }
   public string AccessToken { get; set; }
   public string IdToken { get; set; }
}
