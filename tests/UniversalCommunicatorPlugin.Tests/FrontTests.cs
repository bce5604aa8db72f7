/*
 * Checks the plug-in's life on the front. Loading writes the settings and menu files, unloading
 * removes its buttons, and a restart reads the menu file instead of downloading it. The shift and
 * sync buttons must report success or failure. Several tests restart the host on the same configs
 * folder and read service state through the Ninject container each time.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Clients.Bellissimo.Interfaces;
using LazyCache;
using Ninject;
using Plugin.Extension;
using UniversalCommunicatorPlugin.App.Interfaces;
using Xunit;

namespace UniversalCommunicatorPlugin.Tests
{
    public class FrontTests
    {
        [Fact]
        public void LoadWritesSettingsAndMenuAndSecondStartReadsTheMenuFile()
        {
            using var front = new TestFront();
            var menuFile = Path.Combine(front.Configs, "Nomenclature.dat");
            Assert.Contains("был успешно инициализирован", front.Output);
            Assert.True(File.Exists(menuFile));
            Assert.True(File.Exists(Path.Combine(front.Configs, "bellissimo_config.xml")));
            Assert.True(File.Exists(Path.Combine(front.Configs, "universalcommunicator_config.xml")));

            front.Host.Dispose();
            Assert.Empty(front.Host.Operations.Buttons);
            Assert.Contains("был успешно выгружен", front.Output);

            // An unchanged write time after the restart shows the menu came from the file. The
            // one-second sleep gives a background download time to rewrite it if one were started.
            var written = File.GetLastWriteTimeUtc(menuFile);
            front.Start();
            Assert.NotNull(ServiceProvider.Container.Get<INomenclatureService>().GetProduct(TestFront.Margherita));
            Thread.Sleep(1000);
            Assert.Equal(written, File.GetLastWriteTimeUtc(menuFile));

            // a write cut short leaves a corrupt file: the next start downloads the menu again
            front.Host.Dispose();
            File.WriteAllText(menuFile, File.ReadAllText(menuFile).Substring(0, 40));
            front.Start();
            Assert.NotNull(ServiceProvider.Container.Get<INomenclatureService>().GetProduct(TestFront.Margherita));
        }

        [Fact]
        public void OpenAndCloseFollowTheFiscalShift()
        {
            using var front = new TestFront();
            var output = front.Run("open", "open", "close", "close");
            // The (?s) option lets .* cross lines, so the four messages must appear in this order:
            // the second open and the second close each fail.
            Assert.Matches("(?s)NOTIFY: Смена успешно открыта.*ERROR: Произошел сбой при открытии смены.*"
                + "NOTIFY: Смена успешно закрыта.*ERROR: Произошел сбой при закрытии смены", output);
        }

        [Fact]
        public void SyncKeepsTheMenuCachedAndRetriesOneDownloadWhileTheMenuIsRefused()
        {
            using var front = new TestFront();
            const string sync = "menu UC: Синхронизация данных Bellissimo EPOS";
            var menuFile = Path.Combine(front.Configs, "Nomenclature.dat");
            var written = File.GetLastWriteTimeUtc(menuFile);
            // Cached entries now live one second, so the menu expires during the sleeps below and
            // must still be served after expiry.
            ServiceProvider.Container.Get<IAppCache>().DefaultCachePolicy.DefaultCacheDurationSeconds = 1;
            front.Run(sync);
            // Waits up to 5 s (50 × 100 ms) for the sync to rewrite the menu file.
            for (var i = 0; i < 50 && File.GetLastWriteTimeUtc(menuFile) == written; i++)
                Thread.Sleep(100);
            Thread.Sleep(1500);
            Assert.NotNull(ServiceProvider.Container.Get<INomenclatureService>().GetProduct(TestFront.Margherita));

            ServiceProvider.Container.Get<IBellissimoConfig>().MenuToken = "wrong";
            front.Run(sync, sync);
            Thread.Sleep(2000);
            // With a refused token, two syncs in a row must log the download failure exactly once.
            Assert.Single(Regex.Matches(front.Output, "Get or write nomenclature data is failded"));
        }

        [Theory]
        [InlineData("T-0001", "NOTIFY: Данные Bellissimo успешно обновлены")]
        [InlineData("T-9999", "ERROR: Данные Bellissimo не удалось обновить: Организация для терминала T-9999 не найдена")]
        public void SyncButtonFetchesTheOrganizationAnew(string terminalId, string message)
        {
            // The terminal id goes into the written config, so T-9999 has no organization to
            // fetch.
            using var front = new TestFront(terminalId);
            Assert.Contains(message, front.Run("menu UC: Синхронизация данных Bellissimo EPOS"));
        }
    }
}
