/*
 * Ties the front's cafe-session events to the communicator client. When a session opens or closes,
 * it asks the client to open or close a Z-report, then shows a 20-second notification or error and
 * logs failures. Both subscriptions are registered with the caller's composite through
 * DisposeWith.
 */
using Ninject;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Reactive.Disposables;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorPlugin.App.Extensions;

namespace UniversalCommunicatorPlugin.App.Handlers
{
    internal class CafeSessionHandler : IDisposable
    {
        private bool disposedValue;
        /// <summary>
        /// The composite is shared with the caller. Dispose(true) disposes the whole composite,
        /// including anything else the caller put into it, not only this handler's two
        /// subscriptions.
        /// </summary>
        private CompositeDisposable _disposable;

        #region Dependency
        private readonly IUniversalCommunicatorClient _client;
        private readonly ILogger _logger;
        #endregion

        public CafeSessionHandler(CompositeDisposable compositeDisposable, ILogger logger)
        {
            this._disposable = compositeDisposable;
            // The client is resolved from the container during construction, so it must be
            // registered before this handler is created.
            _client = ServiceProvider.Container.Get<IUniversalCommunicatorClient>();
            this._logger = logger;

            PluginContext.Notifications.CafeSessionOpening.Subscribe(OpenSession).DisposeWith(this._disposable);
            PluginContext.Notifications.CafeSessionClosing.Subscribe(CloseSession).DisposeWith(this._disposable);
        }

        /// <summary>
        /// Runs on the closing notification, and the printer and view manager in the tuple are not
        /// used. The outcome depends only on the boolean that CloseZReport returns.
        /// </summary>
        private void CloseSession((IReceiptPrinter receiptPrinter, IViewManager viewManager) obj)
        {
            if (_client.CloseZReport())
            {
                PluginContext.Operations.AddNotificationMessage("Смена успешно закрыта", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(20));
            }
            else
            {
                PluginContext.Operations.AddErrorMessage("Произошел сбой при закрытии смены", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(20));
                _logger.Error("Произошел сбой при закрытии смены");
            }
        }

        private void OpenSession((IReceiptPrinter receiptPrinter, IViewManager viewManager) obj)
        {
            if (_client.OpenZReport())
            {
                PluginContext.Operations.AddNotificationMessage("Смена успешно открыта", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(20));
            }
            else
            {
                PluginContext.Operations.AddErrorMessage("Произошел сбой при открытии смены", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(20));
                _logger.Error("Произошел сбой при открытии смены");
            }
        }

        /// <summary>
        /// The composite is disposed only on an explicit Dispose call, never from the finalizer,
        /// and disposedValue turns repeated calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _disposable?.Dispose();
                }

                disposedValue = true;
            }
        }

         ~CafeSessionHandler()
         {
             Dispose(disposing: false);
         }

         public void Dispose()
         {
             Dispose(disposing: true);
             GC.SuppressFinalize(this);
         }
    }
}
