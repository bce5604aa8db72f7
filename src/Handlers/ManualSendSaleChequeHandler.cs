/*
 * Adds a plug-in menu button that lets the cashier send an order's sale cheque for fiscalization
 * by hand. The constructor takes the UniversalCommunicator client, the fiscal data service and the
 * order converter from the plug-in container, then registers the button. On a press,
 * SendSaleCheque asks for the order number, refuses an order that already has fiscal data, and
 * builds the request with isForce set so the organization's fiscal hours are not checked.
 * SaleOrder then sends the request and hands the response to the fiscal data service, and the
 * result is printed. Every failure is logged and shown to the cashier as an error message instead
 * of reaching the front.
 */
using System;
using System.Reactive.Disposables;
using Ninject;
using Resto.Front.Api.UI;
using Serilog;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Interfaces;

namespace UniversalCommunicatorPlugin.App.Handlers
{
    /// <summary>
    /// Обработчик кнопки ручной отправки чека продажи заказа в UniversalCommunicator
    /// </summary>
    internal class ManualSendSaleChequeHandler : IDisposable
    {
        /// <summary>
        /// Container passed in by the caller; the button registration is added to it, and Dispose
        /// disposes all of it.
        /// </summary>
        private readonly CompositeDisposable _disposable;
        private readonly ILogger _logger;
        private readonly IUniversalCommunicatorClient _client;
        private readonly IFiscalDataService _fiscalDataService;
        private readonly IOrderConverter _orderConverter;

        public ManualSendSaleChequeHandler(CompositeDisposable disposables, ILogger logger)
        {
            _disposable = disposables;
            _logger = logger;
            _client = PluginContext.Container.Get<IUniversalCommunicatorClient>();
            _fiscalDataService = PluginContext.Container.Get<IFiscalDataService>();
            _orderConverter = PluginContext.Container.Get<IOrderConverter>();

            // The IDisposable returned for the button goes into the shared container, so the
            // button registration lasts only as long as that container.
            PluginContext.Operations.AddButtonToPluginsMenu("UC: Отправить чек продажи вручную", SendSaleCheque).DisposeWith(disposables);
        }

        private void SendSaleCheque((IViewManager viewManager, IReceiptPrinter receiptPrinter) obj)
        {
            try
            {
                // Throws OperationCanceledException when the dialog returns no number and
                // ArgumentException when no order has that number; both end in the catch below.
                var order = obj.viewManager.RequestOrderByNumber();
                // Any stored fiscal data, even from an earlier automatic fiscalization, blocks a
                // second sale of the same order.
                if (_fiscalDataService.GetFiscalInfo(order.Id) is not null)
                    throw new InvalidOperationException($"Заказ №{order.Number} уже фискализирован");

                // Фискальные часы организации не проверяются
                var fiscalInfo = _client.SaleOrder(_fiscalDataService, _orderConverter.GetSaleRequest(ref order, isForce: true), order.Id);
                // SaleOrder has already handed the response to the fiscal data service, so if
                // printing throws here the order still counts as fiscalized and can be reprinted
                // from the print-fiscal-data button.
                obj.receiptPrinter.Print(FiscalDataHelper.GetFiscalData(fiscalInfo, fiscalInfo.AppletVersion));

                _logger.Information("Чек продажи заказа {Num}:{Id} отправлен вручную, чек №{Receipt}", order.Number, order.Id, fiscalInfo.ReceiptSeq);
                PluginContext.Operations.AddNotificationMessage($"Чек продажи заказа №{order.Number} успешно отправлен", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(20));
            }
            catch (Exception exception)
            {
                // A catch-all, so a cancelled dialog, an unknown order, a refused sale and a
                // printer failure all produce the same log entry and a two-minute error message.
                _logger.Error(exception, "Не удалось отправить чек продажи: {Message}", exception.Message);
                PluginContext.Operations.AddErrorMessage("Не удалось отправить чек продажи: " + exception.Message, "UniversalCommunicatorPlugin", TimeSpan.FromMinutes(2));
            }
        }

        public void Dispose()
        {
            // Disposes the whole shared container, including the menu button and anything else the
            // caller put into it.
            _disposable.Dispose();
        }
    }
}
