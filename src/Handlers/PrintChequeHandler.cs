/*
 * Adds a plug-in menu button that reprints the fiscal data already stored for an order. The
 * fiscalization service is not called. The handler asks for the order number, reads that order's
 * stored fiscal response from the fiscal data service and prints it with the same FiscalDataHelper
 * layout used after a sale. Errors are logged and shown to the cashier for two minutes.
 */
using System;
using System.Reactive.Disposables;
using Ninject;
using Resto.Front.Api.UI;
using Serilog;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Interfaces;

namespace UniversalCommunicatorPlugin.App.Handlers
{
    /// <summary>
    /// Обработчик кнопки повторной печати фискальных данных заказа
    /// </summary>
    internal class PrintChequeHandler : IDisposable
    {
        private readonly CompositeDisposable _disposable;
        private readonly ILogger _logger;
        private readonly IFiscalDataService _fiscalDataService;

        public PrintChequeHandler(CompositeDisposable disposables, ILogger logger)
        {
            _disposable = disposables;
            _logger = logger;
            _fiscalDataService = PluginContext.Container.Get<IFiscalDataService>();

            PluginContext.Operations.AddButtonToPluginsMenu("UC: Печать фискальных данных заказа", PrintCheque).DisposeWith(disposables);
        }

        private void PrintCheque((IViewManager viewManager, IReceiptPrinter receiptPrinter) obj)
        {
            try
            {
                var order = obj.viewManager.RequestOrderByNumber();
                // A null result means the order was never fiscalized, which is the opposite of the
                // guard in the manual sale button; the exception goes to the catch below like any
                // other failure.
                var fiscalInfo = _fiscalDataService.GetFiscalInfo(order.Id)
                    ?? throw new InvalidOperationException($"Заказ №{order.Number} не был фискализирован");
                obj.receiptPrinter.Print(FiscalDataHelper.GetFiscalData(fiscalInfo, fiscalInfo.AppletVersion));
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Не удалось напечатать фискальные данные: {Message}", exception.Message);
                PluginContext.Operations.AddErrorMessage("Не удалось напечатать фискальные данные: " + exception.Message, "UniversalCommunicatorPlugin", TimeSpan.FromMinutes(2));
            }
        }

        public void Dispose()
        {
            // Disposes the shared container, which also removes the button registration that was
            // added to it.
            _disposable.Dispose();
        }
    }
}
