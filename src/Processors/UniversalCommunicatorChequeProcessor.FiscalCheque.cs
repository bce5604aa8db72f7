/*
 * Builds the documents printed around an order's cheque: a feedback QR code before it and the
 * fiscal data after it. The order is looked up and the organization is taken from the terminal id
 * in the Bellissimo config. The stored fiscal response is reused unless isRefunded is set;
 * otherwise a new sale is sent through SaleOrder. Any exception is logged and shown to the
 * cashier, and the cheque is still returned with whatever parts were filled before the failure.
 */
using System;
using Clients.Bellissimo.Interfaces;
using Ninject;
using Resto.Front.Api.UI;
using UniversalCommunicatorPlugin.App.CashControl.FiscalCheque;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Helpers;

namespace UniversalCommunicatorPlugin.App.Processors
{
    public partial class UniversalCommunicatorChequeProcessor
    {
        /// <summary>
        /// Фискализирует заказ, если он еще не фискализирован или по нему только что был возврат,
        /// и собирает документы для печати. Если заказ не фискализирован, чек печатается без фискальных данных.
        /// </summary>
        private FiscalChequeInfo AddFiscalInformation(Guid orderId, IViewManager viewManager, bool isRefunded)
        {
            // Created before the try block so that its default "left" documents are returned if
            // any step throws. For example, a failed organization lookup leaves both parts at
            // their defaults, and a failed sale keeps the QR code but leaves the default
            // AfterCheque.
            var cheque = new FiscalChequeInfo();
            try
            {
                var order = _operationService.GetOrderById(orderId)
                    ?? throw new ArgumentNullException("orderId", $"Не удалось найти запрашиваемый заказ с id - {orderId}");
                var organization = _organizationClient.GetOrganization(PluginContext.Container.Get<IBellissimoConfig>().TerminalId);
                cheque.BeforeCheque = FeedBackQRHelper.GetFeedbackQR(order.Id.ToString(), organization.Id.ToString());

                // After a refund the stored response is ignored on purpose, so the order is sold
                // again and gets a new receipt instead of reprinting the old one.
                var fiscalInfo = isRefunded ? null : _fiscalDataService.GetFiscalInfo(orderId);
                if (fiscalInfo is null)
                {
                    // Called without isForce, so unlike the manual button this path keeps the
                    // converter's fiscal-hours check. If the converter refuses the order, the
                    // cheque prints without fiscal data.
                    fiscalInfo = _client.SaleOrder(_fiscalDataService, _orderConverter.GetSaleRequest(ref order), order.Id);
                    _logger.Information("Заказ {Num}:{Id} фискализирован, чек №{Receipt}", order.Number, order.Id, fiscalInfo.ReceiptSeq);
                }

                cheque.AfterCheque = FiscalDataHelper.GetFiscalData(fiscalInfo, fiscalInfo.AppletVersion);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Заказ {Id} не был фискализирован: {Message}", orderId, ex.Message);
                _operationService.AddErrorMessage("Заказ не был фискализирован: " + ex.Message, "UniversalCommunicatorPlugin", TimeSpan.FromMinutes(2));
            }

            return cheque;
        }
    }
}
