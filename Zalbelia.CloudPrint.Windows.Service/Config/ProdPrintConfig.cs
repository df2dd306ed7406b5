/*
 * Settings for the "prod" environment, which AppData also falls back to when no environment name
 * is given; LocalTesting is off and updates are checked daily.
 */
using System;

namespace Zalbelia.CloudPrint.Windows.Service.Config
{
    public class ProdPrintConfig : ICloudPrintConfig
    {
        public string ApiUrl
        {
            get
            {
                return "https://prod-cloud-print-api.printhub.example/v1";
            }
        }

        public string RegistrationDomain
        {
            get
            {
                return "prod-cloud-print-ui.printhub.example";
            }
        }

        public string InstallLink
        {
            get
            {
                return "https://prod-cloud-print-ui.printhub.example/install";
            }
        }

        public string Region => "us-west-2";

        public string BucketName => "arn:aws:s3:us-west-2:<AWS_ACCOUNT_ID>:accesspoint/cloud-print-api-prod-bucket";

        public bool LocalTesting => false;

        public string UpdateUrl => "http://notice.updates.example/cloudbridge/";

        /// <summary>
        /// Days, hours, minutes and seconds: exactly one day between update checks.
        /// </summary>
        public TimeSpan UpdateInterval { get { return new TimeSpan(1, 0, 0, 0); } }
    }
}
