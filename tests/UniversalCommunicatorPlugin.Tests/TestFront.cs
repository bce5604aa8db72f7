/*
 * Builds a front with the plug-in loaded for one test. The constructor points every service
 * address at a free loopback port, writes both config files into a temporary folder of its own and
 * calls Start. After Host.Dispose, Start can be called again to restart on the same folder, and
 * the shared writer keeps the output of every start. Run feeds lines to the host and returns only
 * the output they added.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Clients.Bellissimo.Models;
using FrontStub;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Ninject;
using Plugin.Extension;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UniversalCommunicatorPlugin.Tests
{
    /// <summary>
    /// The POS front stand-in with the plug-in loaded, its services on free ports of this machine
    /// and a configs folder of its own.
    /// </summary>
    internal sealed class TestFront : IDisposable
    {
        public static readonly Guid Margherita = new Guid("10000000-0000-0000-0000-000000000001");
        private readonly StringWriter _output = new StringWriter();

        static TestFront()
        {
            // each loaded plug-in keeps a pool thread for its fiscal data loop
            ThreadPool.SetMinThreads(64, 64);
        }

        public TestFront(string terminalId = "T-0001")
        {
            var bellissimo = BellissimoConfig.Default;
            // Each address gets its own port, so the menu, organization and fiscal services never
            // share one.
            bellissimo.MenuUrl = FreeAddress();
            bellissimo.OrganizationUrl = FreeAddress();
            bellissimo.TerminalId = terminalId;
            var fiscal = UniversalCommutatorConfig.Default;
            fiscal.Address = FreeAddress();
            Directory.CreateDirectory(Configs);
            File.WriteAllText(Path.Combine(Configs, "bellissimo_config.xml"), bellissimo.ToXml());
            File.WriteAllText(Path.Combine(Configs, "universalcommunicator_config.xml"), fiscal.ToXml());
            Start();
        }

        /// <summary>
        /// A fresh Guid gives every front its own folder. The initializer runs before the
        /// constructor body, so Configs is already set when the constructor writes there.
        /// </summary>
        public string Configs { get; } = Path.Combine(Path.GetTempPath(), "uc-plugin-tests", Guid.NewGuid().ToString("N"));

        public FrontHost Host { get; private set; }

        public string Output => _output.ToString();

        /// <summary>
        /// Resolved on every access, so after a restart it comes from the container as it is then.
        /// </summary>
        public IOrderConverter Converter => ServiceProvider.Container.Get<IOrderConverter>();

        public void Start()
        {
            // a new front process: LazyCache's services share one static cache
            CachingService.DefaultCacheProvider = new Lazy<ICacheProvider>(() => new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
            // The orders.json file beside the test binaries supplies the orders that tests pay by
            // number.
            Host = new FrontHost(Configs, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "orders.json"), _output);
            var nomenclature = ServiceProvider.Container.Get<INomenclatureService>();
            // Waits up to 20 s (200 × 100 ms) for the menu to load, so tests can convert orders
            // right away.
            for (var i = 0; i < 200 && nomenclature.GetProduct(Margherita) is null; i++)
                Thread.Sleep(100);
        }

        /// <summary>The cashier's actions, one a line; answers what the front printed for them.</summary>
        public string Run(params string[] lines)
        {
            // The output length before the run marks where the new output begins.
            var start = _output.GetStringBuilder().Length;
            Host.Run(new StringReader(string.Join("\n", lines)));
            return _output.ToString().Substring(start);
        }

        public void Dispose() => Host.Dispose();

        private static string FreeAddress()
        {
            // Port 0 lets the system pick an unused port. The listener stops right away, so the
            // port is free again when the address is used.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}";
        }
    }
}
