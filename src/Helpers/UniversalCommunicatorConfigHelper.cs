/*
 * Loads and saves the communicator settings as XML in the front's configs directory. The order is:
 * the saved file first, then a base file beside the plugin assembly, then
 * UniversalCommutatorConfig.Default. Whichever seed is chosen is written back to the configs
 * directory before it is returned.
 */
using System.IO;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Extensions;
using System.Reflection;
using System.Windows.Controls;

namespace UniversalCommunicatorPlugin.App.Helpers
{
    public static class UniversalCommunicatorConfigHelper
    {
        private const string BaseConfigFileName = "base.universalcommunicator_config.xml";
        private const string ConfigFileName = "universalcommunicator_config.xml";
        public static UniversalCommutatorConfig Load()
        {
            var pathToConfigFile = Path.Combine(PluginContext.IntegrationService.GetConfigsDirectoryPath(), ConfigFileName);

            var defaultConfig = UniversalCommutatorConfig.Default;

            if (File.Exists(pathToConfigFile))
            {
                var configFromFile = File.ReadAllText(pathToConfigFile).FromXml<UniversalCommutatorConfig>();
                // When a saved file lacks NotFiscalSource, it gets the default's value in memory
                // only; the file itself is not rewritten.
                if (configFromFile.NotFiscalSource is null)
                    configFromFile.NotFiscalSource = defaultConfig.NotFiscalSource;
                return configFromFile;
            }
            else
            {
                pathToConfigFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);
                if (File.Exists(pathToConfigFile))
                {
                    var configFromFile = File.ReadAllText(pathToConfigFile).FromXml<UniversalCommutatorConfig>();
                    defaultConfig = configFromFile;
                    // defaultConfig and configFromFile are the same object here. A missing
                    // NotFiscalSource therefore becomes an empty string, not the default value
                    // used in the saved-file branch, and that empty string is what gets saved.
                    if (defaultConfig.NotFiscalSource is null)
                        configFromFile.NotFiscalSource = string.Empty;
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

        public static void Save(UniversalCommutatorConfig config)
        {
            File.WriteAllText(Path.Combine(PluginContext.IntegrationService.GetConfigsDirectoryPath(), ConfigFileName), config.ToXml());
        }
    }
}
