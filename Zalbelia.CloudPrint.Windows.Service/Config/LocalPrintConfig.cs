/*
 * Settings for services running on this machine: the API on port 3333 and the install page on port
 * 4203, with the same region and bucket as the sandbox config.
 */
using System;

namespace Zalbelia.CloudPrint.Windows.Service.Config
{
    public class LocalPrintConfig : ICloudPrintConfig
    {
        public string ApiUrl
        {
            get
            {
                return "http://localhost:3333/api";
            }
        }

        public string RegistrationDomain
        {
            get
            {
                return "localhost";
            }
        }

        public string InstallLink
        {
            get
            {
                return "http://localhost:4203/install";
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
