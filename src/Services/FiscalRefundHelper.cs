/*
 * Runs a refund for an order on the fiscal registrar. It loads the fiscal data saved for the sale
 * and builds a refund request from the order's current sale request plus that receipt's
 * identifiers. It then sends the request through the client and reports the outcome to the user as
 * a notification or an error message. It returns true when there is nothing to refund or the
 * refund succeeded, and false when the refund is refused or any exception is thrown.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using System;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Interfaces;

namespace UniversalCommunicatorPlugin.App.Services
{
    /// <summary>
    /// ФР Chek Service
    /// </summary>
    internal static class FiscalRefundHelper
    {
        internal static bool TryRefundOrder(IUniversalCommunicatorClient client, IFiscalDataService fiscalDataService, IOrderConverter orderConverter, IOrder order, ILogger logger)
        {
            try
            {
                var responseSaleInfo = fiscalDataService.GetFiscalInfo(order.Id);
                if (responseSaleInfo is null)
                {
                    // An order with no stored fiscal data counts as success without calling the
                    // client, so an order that was never fiscalized does not block the caller.
                    return true;
                }

                // The order is passed by ref, so the converter can replace the caller's reference,
                // and the log lines below use whatever order holds afterwards.
                var refundRequest = orderConverter.GetSaleRequest(ref order, false);

                // Company, staff and line data come from the freshly built request. DateTime,
                // FiscalSign, ReceiptSeq and TerminalId identify the original receipt being
                // refunded.
                RefundSaleRequest request = new()
                {
                    CompanyAddress = refundRequest.CompanyAddress,
                    CompanyInn = refundRequest.CompanyInn,
                    CompanyName = refundRequest.CompanyName,
                    ExtraInfo = refundRequest.ExtraInfo,
                    SaleParams = refundRequest.SaleParams,
                    StaffName = refundRequest.StaffName,
                    Information = new RefundInformation()
                    {
                        DateTime = responseSaleInfo.DateTime,
                        FiscalSign = responseSaleInfo.FiscalSign,
                        ReceiptSeq = responseSaleInfo.ReceiptSeq,
                        TerminalId = responseSaleInfo.TerminalId,
                    }
                };

                // Payment amounts are replaced with those recorded at sale time, so the refund
                // repeats the original card and cash split rather than one computed from the order
                // now.
                request.SaleParams.ReceivedCard = responseSaleInfo.ReceivedCard;
                request.SaleParams.ReceivedCash = responseSaleInfo.ReceivedCash;

                if (client.Refund(request))
                {
                    logger.Information("Для заказа {Num}:{Id} успешно выполнен возврат", order.Number, order.Id);
                    PluginContext.Operations.AddNotificationMessage("Возврат успешно выполнен", "UniversalCommunicatorPlugin", TimeSpan.FromSeconds(15));

                    return true;
                }
                else
                {
                    logger.Information("Не удалось выполнить возврат для заказа {Num}:{Id}", order.Number, order.Id);
                    // The error stays on screen for two minutes, against fifteen seconds for the
                    // success notice.
                    PluginContext.Operations.AddErrorMessage("Не удалось выполнить возврат, проверьте доступность ФР", "UniversalCommunicatorPlugin", TimeSpan.FromMinutes(2));

                    return false;
                }
            }
            catch (ArgumentNullException ex)
            {
                // Both handlers show the exception text to the user, log it and report failure, so
                // no exception reaches the caller.
                PluginContext.Operations.AddErrorMessage(ex.Message, "UniversalCommunicatorPlugin", TimeSpan.FromMinutes(2));
                logger.Error(ex, "process fiscalization return exception");

                return false;
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(ex.Message, "UniversalCommunicatorPlugin", TimeSpan.FromMinutes(2));
                logger.Error(ex, "process fiscalization return exception");

                return false;
            }
        }
    }
}
