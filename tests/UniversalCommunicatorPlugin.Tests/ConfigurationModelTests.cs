/*
 * Drives the settings model the way its window would. It shows the values from the config files
 * TestFront wrote and checks each token against the running services. It refuses to save a blank
 * terminal id. Once saved, its settings change which orders the loaded plug-in fiscalizes.
 */
using System.IO;
using UniversalCommunicatorPlugin.App.Wpf.Enums;
using UniversalCommunicatorPlugin.App.Wpf.Models;
using Xunit;

namespace UniversalCommunicatorPlugin.Tests
{
    public class ConfigurationModelTests
    {
        /// <summary>
        /// CheckAccess must run first; the three statuses are then read in menu, organization,
        /// fiscal service order.
        /// </summary>
        private static AccessStatus[] Access(ConfigurationModel model)
        {
            model.CheckAccess();
            return new[] { model.AccessMenuItems, model.AccessOrganization, model.AccessUniversalCommunicator };
        }

        [Fact]
        public void ChecksTheTypedValuesAndSavesThemForThePlugin()
        {
            using var front = new TestFront();
            var model = new ConfigurationModel(null);
            Assert.Equal("T-0001", model.TerminalId);
            Assert.Equal("Marketplace", model.NotFiscalSource);
            Assert.Equal(new[] { AccessStatus.Available, AccessStatus.Available, AccessStatus.Available }, Access(model));

            var (menuToken, organizationToken, ucToken) = (model.MenuToken, model.OrganizationToken, model.UniversalCommunicatorToken);
            model.MenuToken = model.OrganizationToken = model.UniversalCommunicatorToken = "wrong";
            Assert.Equal(new[] { AccessStatus.Unavailable, AccessStatus.Unavailable, AccessStatus.Unavailable }, Access(model));

            // A terminal id of only whitespace counts as blank and blocks saving.
            model.TerminalId = " ";
            Assert.False(model.CanConfigSave());
            (model.MenuToken, model.OrganizationToken, model.UniversalCommunicatorToken, model.TerminalId) = (menuToken, organizationToken, ucToken, "T-0001");
            model.NotFiscalSource = "Call center";
            // With the tokens restored and a terminal id set, saving is allowed again.
            Assert.True(model.CanConfigSave());
            model.ConfigSave();

            Assert.Contains("<NotFiscalSource>Call center</NotFiscalSource>", File.ReadAllText(Path.Combine(front.Configs, "universalcommunicator_config.xml")));
            // The saved source reaches the running plug-in: order 8 is now refused as coming from
            // a non-fiscal source, while order 9 goes through.
            Assert.Contains("ERROR: Заказ не был фискализирован: Заказ поступил не из фискализируемого источника", front.Run("open", "pay 8"));
            Assert.DoesNotContain("ERROR", front.Run("pay 9"));
        }
    }
}
