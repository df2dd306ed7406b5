/*
 * Builds an S3Helper for a given bucket from three inputs: the registration config, the stored IAM
 * credentials and a database id read from the Cognito ID token. CreateClient maps the loaded
 * config through an async step. That step creates the S3 client for the config's region and then
 * reads the id, and both go into the helper, which uses the id as its key prefix.
 */
using System.IdentityModel.Tokens.Jwt;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Messaging;

public class S3ConnectionService
{
	private readonly CloudPrintRegistrationService cloudPrintRegistrationService;
	private readonly CloudPrintCredentialStore cloudPrintCredentialStore;

	public S3ConnectionService(CloudPrintCredentialStore cloudPrintCredentialStore, CloudPrintRegistrationService cloudPrintRegistrationService)
	{
		this.cloudPrintCredentialStore = cloudPrintCredentialStore;
		this.cloudPrintRegistrationService = cloudPrintRegistrationService;
	}

	public Task<IResultMonad<S3Helper>> CreateClient(string bucketName)
	{
		return cloudPrintRegistrationService.LoadConfig().Select(async config =>
		{
			var amazonS3Client = await CreateAmazonS3Client(config);

			var globalDbId = await GetGlobalDbId();

			return new S3Helper(amazonS3Client, bucketName, globalDbId);
		});
	}

	private async Task<int> GetGlobalDbId()
	{
		var cognitoAuth = await cloudPrintCredentialStore.GetCognitoAuth();
		// The first claim named "custom:GlobalDbId" is used. For example, "42" yields 42, a
		// missing or empty claim throws, and "4x" throws as not an integer.
		var globalDbIdClaim = new JwtSecurityTokenHandler().ReadJwtToken(cognitoAuth.IdToken).Claims
			.FirstOrDefault(r => r.Type == "custom:GlobalDbId")?.Value;

		if (string.IsNullOrEmpty(globalDbIdClaim))
		{
			throw new Exception("Unable to get the GlobalDbId");
		}
		if (!int.TryParse(globalDbIdClaim, out var globalDbId))
		{
			throw new Exception("GlobalDbId is not a valid integer");
		}
		return globalDbId;
	}

	private async Task<AmazonS3Client> CreateAmazonS3Client(CloudPrintConfig config)
	{
		var creds = await cloudPrintCredentialStore.GetIamCreds();
		// The same region string sets both the signing region and the endpoint.
		var s3Config = new AmazonS3Config {AuthenticationRegion = config.Region, RegionEndpoint = RegionEndpoint.GetBySystemName(config.Region)};

		return new AmazonS3Client(creds.AccessKey, creds.SecretKey, creds.Token, s3Config);
	}
}
