/*
 * Downloads a document from S3 into a uniquely named temporary file and returns the string that
 * WriteTempFile gives back. It loads the registration config for its region, parses the S3
 * reference into bucket and key, and fetches IAM credentials. With these it builds a client bound
 * to the configured region and streams the object into WriteTempFile. Both the client and the
 * response are disposed when the method returns.
 */
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;
using Amazon.S3;
using Amazon.S3.Model;
using Zalbelia.Utils;

namespace Zalbelia.CloudPrint.Api;

public class S3Downloader(
    CloudPrintCredentialStore cloudPrintCredentialStore,
    IMachinePrinterService machinePrinterService,
    CloudPrintRegistrationService cloudPrintRegistrationService)
{
    public async Task<string> Download(string s3Document, string fileExt)
    {
        var config = cloudPrintRegistrationService.LoadConfig().Unwrap();

        var parsedS3 = AwsHelpers.Parse("cloud-print", s3Document);
        var s3Request = new GetObjectRequest()
        {
            Key = parsedS3.DocumentKey,
            BucketName = parsedS3.S3Bucket,
        };

        var iamCreds = await cloudPrintCredentialStore.GetIamCreds();

        using var amazonS3 = new AmazonS3Client(
            iamCreds.AccessKey,
            iamCreds.SecretKey,
            iamCreds.Token,
            new AmazonS3Config()
            {
                AuthenticationRegion = config.Region,
                RegionEndpoint = Amazon.RegionEndpoint.GetBySystemName(config.Region)
            }
        );

        using var response = await amazonS3.GetObjectAsync(s3Request);
        // fileExt is appended straight after the GUID, so it must include its dot: ".pdf" gives a
        // name such as "<guid>.pdf".
        return await machinePrinterService.WriteTempFile($"{Guid.NewGuid()}{fileExt}", response.ResponseStream);
    }
}
