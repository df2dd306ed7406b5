/*
 * Maps lower-case environment names to one config object each. TryGetConfig lowercases the name
 * first, so "Prod" and "PROD" both find the prod entry, and an unknown name returns false with a
 * null config.
 */
using System.Collections.Generic;

namespace Zalbelia.CloudPrint.Windows.Service.Config
{
    public class CloudPrintConfigLookup
    {
        public bool TryGetConfig(string env, out ICloudPrintConfig? config)
        {
            return this.config.TryGetValue(env.ToLower(), out config);
        }

        /// <summary>
        /// Each lookup object builds its own set of seven config instances when it is created.
        /// </summary>
        private Dictionary<string, ICloudPrintConfig> config = new Dictionary<string, ICloudPrintConfig>()
        {
            { "beta", new BetaPrintConfig() },
            { "local", new LocalPrintConfig() },
            { "sandbox", new SandboxPrintConfig() },
            { "dev", new DevPrintConfig() },
            { "qae", new QaePrintConfig() },
            { "stage", new StagePrintConfig() },
            { "prod", new ProdPrintConfig() }
        };
    }
}
