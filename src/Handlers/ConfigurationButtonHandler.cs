/*
 * Adds two buttons to the plugins menu. One opens the configuration dialog on the WPF dispatcher.
 * The other refreshes Bellissimo data by dropping the cached organization entry, requesting the
 * organization again for the configured terminal and updating the nomenclature. Both button
 * registrations go into the caller's composite disposable, so their lifetime follows that
 * composite rather than this handler, whose Dispose does nothing.
 */
using Awesome.Iiko.ViewSession;
using Clients.Bellissimo.Interfaces;
using Clients.Bellissimo.Models;
using LazyCache;
using Ninject;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Terminal;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Runtime.ExceptionServices;
using System.Windows;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Services;
using UniversalCommunicatorPlugin.App.Wpf.Views;

namespace UniversalCommunicatorPlugin.App.Handlers
{
    /// <summary>
    /// Обработчик кнопки конфигурации плагина
    /// </summary>
    internal class ConfigurationButtonHandler : IDisposable
    {
        private readonly ILogger _logger;


        #region Dependency

        private readonly IAppCache _cache;
        private readonly IMenuItemsClient _menu;
        private readonly IOrganizationClient _organization;
        private readonly IBellissimoConfig _bellissimoConfig;
        private readonly INomenclatureService _nomenclatureService;

        #endregion
        public ConfigurationButtonHandler(CompositeDisposable disposables, ILogger logger)
        {
            // Each label is the text the cashier sees in the plugins menu, and each registration
            // is handed to the caller's composite.
            PluginContext.Operations.AddButtonToPluginsMenu("UC: Конфигурация", ShowConfigurationView).DisposeWith(disposables);
            PluginContext.Operations.AddButtonToPluginsMenu("UC: Синхронизация данных Bellissimo EPOS", UpdateBellissimoData).DisposeWith(disposables);

            _logger = logger;
            _nomenclatureService = PluginContext.NomenclatureService;

            // Dependencies come from the plugin container through Ninject Get, which throws when a
            // service is not registered, so construction fails instead of leaving a null field.
            _cache = PluginContext.Container.Get<IAppCache>();
            _menu = PluginContext.Container.Get<IMenuItemsClient>();
            _organization = PluginContext.Container.Get<IOrganizationClient>();
            _bellissimoConfig = PluginContext.Container.Get<IBellissimoConfig>();
        }

        /// <summary>
        /// The "BellissimoOrganization" cache entry is removed before GetOrganization is called,
        /// and the value that call returns is discarded. An exception in any step skips the
        /// remaining steps and is shown with its message for two minutes. Success is shown for 30
        /// seconds.
        /// </summary>
        private void UpdateBellissimoData((IViewManager viewManager, IReceiptPrinter receiptPrinter) obj)
        {
            try
            {
                _cache.Remove("BellissimoOrganization");
                _organization.GetOrganization(_bellissimoConfig.TerminalId);
                _nomenclatureService.UpdateNomenclature();
                PluginContext.Operations.AddNotificationMessage("Данные Bellissimo успешно обновлены", TimeSpan.FromSeconds(30));
            }
            catch (Exception exception)
            {
                PluginContext.Operations.AddErrorMessage("Данные Bellissimo не удалось обновить: " + exception.Message, TimeSpan.FromMinutes(2));
            }
        }

        void ShowConfigurationView((IViewManager viewManager, IReceiptPrinter receiptPrinter) arg)
        {
            try
            {
                // Invoke marshals the call to the application's UI thread and blocks until the
                // modal dialog closes. Any exception is only logged and is not shown to the
                // cashier.
                Application.Current.Dispatcher.Invoke(() => { ConfigurationView.Generator(arg.viewManager).ShowDialog(); });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        public void Dispose()
        {
        }
    }
}
