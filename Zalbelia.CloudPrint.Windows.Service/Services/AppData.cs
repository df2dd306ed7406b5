/*
 * Application settings chosen once, at construction, from an environment name. It exposes the
 * selected ICloudPrintConfig values, a registration flag, the executable's directory and a bucket
 * name that the process environment can override. Everything except the bucket and the directory
 * comes from the constant config objects.
 */
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Windows.Service.Config;

namespace Zalbelia.CloudPrint.Windows.Service.Services
{
    public class AppData : IAppData
    {
        private readonly CloudPrintConfigLookup cloudPrintConfigLookup = new();
        private readonly ICloudPrintConfig config;
        private readonly bool register;

        public AppData(string env, bool register)
        {
            this.register = register;

            // A null or empty name falls back to "prod"; the lookup lowercases names, so "Beta"
            // also matches.
            if (string.IsNullOrEmpty(env)) { env = "prod"; }

            if (this.cloudPrintConfigLookup.TryGetConfig(env, out ICloudPrintConfig? config))
            {
                this.config = config!;
            }
            else
            {
                // Any unknown name, such as "test", stops construction with an exception.
                throw new Exception($"Unable to load the configuration.");
            }
        }

        public string CloudPrintApi
        {
            get
            {
                return this.config.ApiUrl;
            }
        }

        public bool IsLocalTesting
        {
            get
            {
                return this.config.LocalTesting;
            }
        }

        public string RegistrationDomain
        {
            get
            {
                return this.config.RegistrationDomain;
            }
        }

        public string InstallLink
        {
            get
            {
                return this.config.InstallLink;
            }
        }

        public bool Register { get => this.register; }

        public string UpdateUrl => this.config.UpdateUrl;

        public TimeSpan CheckInterval => this.config.UpdateInterval;

        /// <summary>
        /// BaseDirectory is the folder the app was loaded from, not the process's current
        /// directory.
        /// </summary>
        public string WorkingDirectory => AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The CLOUD_PRINT_BUCKET setting when it is set, else the environment's bucket.
        /// </summary>
        public string BucketName => Environment.GetEnvironmentVariable("CLOUD_PRINT_BUCKET") ?? this.config.BucketName;
    }
}
