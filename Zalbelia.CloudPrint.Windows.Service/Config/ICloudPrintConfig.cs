/*
 * Per-environment settings contract; AppData reads every member from the one instance that
 * CloudPrintConfigLookup picks.
 */
using System;

namespace Zalbelia.CloudPrint.Windows.Service.Config
{
    public interface ICloudPrintConfig
    {
        string ApiUrl { get; }

        string RegistrationDomain { get; }

        string InstallLink { get; }

        string Region { get; }

        string BucketName { get; }

        bool LocalTesting { get; }

        string UpdateUrl { get; }

        TimeSpan UpdateInterval { get; }
    }
}
