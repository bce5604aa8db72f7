/*
 * Sets up and starts the plugin. The constructor registers services in the container and passes
 * the container to PluginContext.Initializing, which resolves the shared services and starts the
 * web socket and nomenclature services. After that it attaches the handlers and the cheque
 * processor to the given CompositeDisposable, which keeps them alive until disposal. Dispose
 * follows the standard pattern, so the subscriptions are released on an explicit call but not from
 * the finalizer.
 */
using System;
using System.Reactive.Disposables;

using Clients.Bellissimo.Clients;
using Clients.Bellissimo.Interfaces;

using Awesome.Iiko.ViewSession;

using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorClientLibrary.Interfaces;

using UniversalCommunicatorPlugin.App.Handlers;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Processors;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Services;

using LazyCache;

using Ninject;
using Ninject.Activation;

using Plugin.Extension;

namespace UniversalCommunicatorPlugin
{
    /// <summary>
    /// Главный класс отвечающий за инициализацию и старт плагина
    /// </summary>
    public class InitPlugin :
        IDisposable
    {
        /// <summary>
        /// Объект хранящий подписки для удержания моментальной работы обработчиков плагина
        /// </summary>
        private readonly CompositeDisposable _disposables;

        /// <summary>
        /// Признак того, что ресурсы плагина уже освобождены
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Первоначальный конструктор инициализации плагина
        /// </summary>
        /// <param name="disposables">Объект хранящий подписки для удержания моментальной работы плагина</param>
        public InitPlugin(CompositeDisposable disposables)
        {
            // The caller owns this collection, but disposing this object also disposes it.
            _disposables = disposables;

            // Реализация служб
            ServiceProvider.AddSingletone<IAppCache>(_ => new
                CachingService());
            ServiceProvider.AddDependency<
                IUniversalCommunicatorClient,
                UniversalCommunicatorClient>();
            // Each resolution goes through the shared cache under a fixed key.
            // BellissimoConfigHelper.Load runs only when that entry is missing or has passed its
            // ten-minute expiry, so config changes can take up to ten minutes to appear.
            ServiceProvider.AddDependency<IBellissimoConfig>(_ => ServiceProvider.Container.Get<IAppCache>()
                .GetOrAdd("BellissimoConfig",
                BellissimoConfigHelper.Load,
                TimeSpan.FromMinutes(10)));
            // Uses the same caching rule as the Bellissimo config, under its own key.
            ServiceProvider.AddDependency<IUniversalCommutatorConfig>(_ => ServiceProvider.Container.Get<IAppCache>()
                .GetOrAdd("UniversalCommutatorConfig",
                UniversalCommunicatorConfigHelper.Load,
                TimeSpan.FromMinutes(10)));
            ServiceProvider.AddDependency<IMenuItemsClient,
                MenuItemsClient>();
            ServiceProvider.AddDependency<IOrganizationClient,
                OrganizationClient>();
            // Registered as a singleton so that the client started in Initializing is the same
            // instance that later resolutions get.
            ServiceProvider.AddSingletone<IWebSocketClient,
                WebSocketOrganizationClient>();
            ServiceProvider.AddSingletone<IViewSession>(_ => new ViewSession());
            ServiceProvider.AddInScope<IOrderConverter,
                OrderConverter>();
            ServiceProvider.AddSingletone<IFiscalDataService,
                FiscalDataService>();
            ServiceProvider.AddSingletone<INomenclatureService,
                NomenclatureService>();

            // Инициализация конфигурации плагина
            PluginContext.Initializing(ServiceProvider.Container);

            // Добавляем обработчики для плагина
            _disposables.AddOperation<CafeSessionHandler>(PluginContext.Logger);
            // These calls must follow Initializing, because PluginContext.Logger is null until
            // Initializing assigns it.
            _disposables.AddOperation<PrintChequeHandler>(PluginContext.Logger);
            _disposables.AddOperation<ManualSendSaleChequeHandler>(PluginContext.Logger);
            _disposables.AddOperation<ConfigurationButtonHandler>(PluginContext.Logger);

            // Добавляем преобразователь чека
            _disposables.AddChequeProcessor<UniversalCommunicatorChequeProcessor>();

            PluginContext.Logger.Information("Плагин {PluginName}:{PluginVersion}-{ReleaseType} был успешно инициализирован",
                "UniversalCommunicatorPlugin", "0.2.5.0", "dev");
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // Once the flag is set, later calls skip the release step.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Runs only on an explicit Dispose, because during finalization the handler
                    // objects may already be collected.
                    _disposables?.Dispose();
                }

                disposedValue = true;
            }

            // This sits outside the guard, so the message is logged on every call, including
            // repeated ones and the finalizer.
            PluginContext.Logger.Information("Виджет плагина {PluginName} был успешно выгружен", "UniversalCommunicatorPlugin");
        }

        ~InitPlugin()
        {
            // Passes false, so only the flag is set and the subscriptions are left alone.
            Dispose(false);
        }

        /// <summary>
        /// Добавляет код для правильного выполнения выгрузки плагина.
        /// </summary>
        public void Dispose()
        {
            // Не изменяйте этот код. Разместите код очистки выше в методе Dispose(bool disposing).
            Dispose(true);
            // The resources are already released, so the finalizer does not need to run
            // Dispose(false) and log again.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
