/*
 * Creates an SqsHelper for the queue URL in the registration config, with the client signing
 * requests using the stored IAM credentials in the config's region.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.SQS;
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Messaging;

public class SqsConnectionService
{
	private readonly CloudPrintRegistrationService cloudPrintRegistrationService;
	private readonly CloudPrintCredentialStore cloudPrintCredentialStore;

	public SqsConnectionService(CloudPrintCredentialStore cloudPrintCredentialStore, CloudPrintRegistrationService cloudPrintRegistrationService)
	{
		this.cloudPrintCredentialStore = cloudPrintCredentialStore;
		this.cloudPrintRegistrationService = cloudPrintRegistrationService;
	}

	public async Task<IResultMonad<SqsHelper>> CreateClient()
	{
		// Credentials are fetched before the config is loaded, so an exception while fetching them
		// reaches the caller instead of becoming a failed result.
		var iamCreds = await cloudPrintCredentialStore.GetIamCreds();

		return cloudPrintRegistrationService.LoadConfig().Select(config =>
		{
			var clientConfig = new AmazonSQSConfig {AuthenticationRegion = config.Region, RegionEndpoint = RegionEndpoint.GetBySystemName(config.Region)};

			var client = new AmazonSQSClient(iamCreds.AccessKey, iamCreds.SecretKey, iamCreds.Token, clientConfig);
			return new SqsHelper(client, config.QueueUrl);
		});
	}
}
