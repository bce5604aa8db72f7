/*
 * Plugs into the front's fiscal cheque queue, and only the before-cheque hook does any work. For a
 * delivery order whose "is_payment_changed" external data is non-empty, it first tries to refund
 * the earlier fiscalization. It then builds fiscal print content for the order and returns it as
 * documents printed before and after the cheque. Services are taken once from the plugin container
 * and kept in fields for the processor's lifetime.
 */
using Awesome.Iiko.ViewSession;
using Clients.Bellissimo.Interfaces;
using DynamicData;
using Ninject;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Terminal;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Windows;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorPlugin.App.CashControl.FiscalCheque;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Models;
using UniversalCommunicatorPlugin.App.Services;
using UniversalCommunicatorPlugin.App.Wpf.Views;


namespace UniversalCommunicatorPlugin.App.Processors
{
    /// <summary>
    /// Обработчик обработки заданий в очереди фискализации
    /// </summary>
    public partial class UniversalCommunicatorChequeProcessor : MarshalByRefObject, IChequeTaskProcessor
    {
        readonly IFiscalDataService _fiscalDataService;
        readonly IOrderConverter _orderConverter;
        readonly ILogger _logger;
        readonly IUniversalCommunicatorClient _client;

        readonly IOperationService _operationService;
        private readonly IOrganizationClient _organizationClient;
        private readonly IMenuItemsClient _menuItemsClient;

        public UniversalCommunicatorChequeProcessor()
        {
            // Ninject TryGet returns null instead of throwing when a service is missing, so any of
            // these fields can be null while construction still succeeds.
            _fiscalDataService = PluginContext.Container.TryGet<IFiscalDataService>();
            _orderConverter = PluginContext.Container.TryGet<IOrderConverter>();
            _client = PluginContext.Container.TryGet<IUniversalCommunicatorClient>();
            _organizationClient = PluginContext.Container.TryGet<IOrganizationClient>();
            _logger = PluginContext.Logger;
            _operationService = PluginContext.Operations;
            _menuItemsClient = PluginContext.Container.TryGet<IMenuItemsClient>();
        }



        public bool IsPrimary { get; }

        /// <summary>
        /// The pay-in, pay-out, report and after-cheque hooks are required by IChequeTaskProcessor
        /// and left empty, so those operations run with no plugin action.
        /// </summary>
        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        /// <summary>
        /// The refund attempt runs first because its outcome is passed on as isRefunded. A failed
        /// refund is only logged, and the cheque still proceeds with isRefunded false. Non-delivery
        /// orders, and delivery orders without the flag, skip the refund step entirely.
        /// </summary>
        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            bool isRefunded = false;
            var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);
            // Any non-empty value stored under the key counts as the flag, whatever its text.
            if (order is IDeliveryOrder deliveryOrder && !string.IsNullOrEmpty(deliveryOrder.TryGetOrderExternalDataByKey("is_payment_changed")))
            {
                _logger.Information("В памяти заказа {Num}:{Id} была информация о том, что в заказе сменился тип оплаты, будет произведена попытка сделать возврат и перефискализировать заказ", order.Number, order.Id);
                if (FiscalRefundHelper.TryRefundOrder(_client, _fiscalDataService, _orderConverter, order, _logger))
                {
                    isRefunded = true;
                }
                else
                {
                    _logger.Information("Не удалось отменить фискализацию, заказ доставки №{Num} не будет перефискализирован", order.Number);
                }
            }

            // AddFiscalInformation receives the order id, the view manager and the refund outcome.
            // Its BeforeCheque and AfterCheque are each wrapped in a one-element list, so exactly
            // one document prints before the cheque and one after.
            var cheque = AddFiscalInformation(chequeTask.OrderId, viewManager, isRefunded);
            return new BeforeDoCheckActionResult
            {
                BeforeCheque = new List<Document>
                {
                    cheque.BeforeCheque
                },
                AfterCheque = new List<Document>
                {
                    cheque.AfterCheque
                }
            };
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }
    }
}
