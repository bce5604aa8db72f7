/*
 * Loads and saves the Bellissimo settings as XML in the front's configs directory. Load prefers
 * the saved file. If that file is absent, Load seeds it from a base file beside the plugin
 * assembly, or from BellissimoConfig.Default when the base file is also absent, and returns what
 * it wrote.
 */
using Clients.Bellissimo.Models;
using System.IO;
using System.Reflection;
using UniversalCommunicatorPlugin.App.Extensions;

namespace UniversalCommunicatorPlugin.App.Helpers
{
    public static class BellissimoConfigHelper
    {
        private const string BaseConfigFileName = "base.bellissimo_config.xml";
        private const string ConfigFileName = "bellissimo_config.xml";
        public static BellissimoConfig Load()
        {
            var pathToConfigFile = Path.Combine(PluginContext.IntegrationService.GetConfigsDirectoryPath(), ConfigFileName);

            var defaultConfig = BellissimoConfig.Default;

            if (File.Exists(pathToConfigFile))
            {
                // An existing file is returned exactly as read, with no defaults merged in and no
                // rewrite.
                var configFromFile = File.ReadAllText(pathToConfigFile).FromXml<BellissimoConfig>();
                
                return configFromFile;
            }
            else
            {
                pathToConfigFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);
                if (File.Exists(pathToConfigFile))
                {
                    var configFromFile = File.ReadAllText(pathToConfigFile).FromXml<BellissimoConfig>();
                    defaultConfig = configFromFile;
                    Save(defaultConfig);
                    return defaultConfig;
                }
                else
                {
                    Save(defaultConfig);
                    return defaultConfig;
                }
            }
        }

        public static void Save(BellissimoConfig config)
        {
            // Overwrites the whole file with the XML that ToXml produces.
            File.WriteAllText(Path.Combine(PluginContext.IntegrationService.GetConfigsDirectoryPath(), ConfigFileName), config.ToXml());
        }
    }
}
