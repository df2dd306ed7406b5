/*
 * Declares read-only application settings: an API address, testing and registration flags, links,
 * a TimeSpan check interval, and directory and bucket names.
 */
using System;

namespace Zalbelia.CloudPrint.Interface
{
    public interface IAppData
    {
        string CloudPrintApi { get; }
        bool IsLocalTesting { get; }
        string RegistrationDomain { get; }
        string InstallLink { get; }
        bool Register { get; }
        string UpdateUrl { get; }
        TimeSpan CheckInterval { get; }
        string WorkingDirectory { get; }
        string BucketName { get; }
    }
}
