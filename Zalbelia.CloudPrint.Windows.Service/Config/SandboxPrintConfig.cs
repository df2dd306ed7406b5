/*
 * Settings for the "sandbox" environment, which points at an API Gateway endpoint and an S3 static
 * website in us-east-2; its region and bucket are the same as the local config's.
 */
using System;

namespace Zalbelia.CloudPrint.Windows.Service.Config
{
    public class SandboxPrintConfig : ICloudPrintConfig
    {
        public string ApiUrl
        {
            get
            {
                // This URL has no "/v1" path, unlike the dev, beta, qae and prod API URLs.
                return "https://<API_GATEWAY_ID>.execute-api.us-east-2.amazonaws.com";
            }
        }

        public string RegistrationDomain
        {
            get
            {
                return "cloud-print-web.s3-website.us-east-2.amazonaws.com";
            }
        }

        public string InstallLink
        {
            get
            {
                return "http://cloud-print-web.s3-website.us-east-2.amazonaws.com/install";
            }
        }

        public string Region => "us-east-2";

        public string BucketName => "arn:aws:s3:us-east-2:<SANDBOX_AWS_ACCOUNT_ID>:accesspoint/cloud-print";

        public bool LocalTesting => true;

        public string UpdateUrl => "http://notice.updates.example/cloudbridge/";

        /// <summary>
        /// Days, hours, minutes and seconds: one update check per day.
        /// </summary>
        public TimeSpan UpdateInterval { get { return new TimeSpan(1, 0, 0, 0); } }
    }
}
