/*
 * Queues fiscal sale data per order in an in-memory keyed cache and writes each entry into its
 * order as external data. The writing happens on a background loop that the constructor starts,
 * and an entry leaves the queue once its change is submitted. Callers add entries with
 * AddFiscalInfo. GetFiscalInfo first reads an entry still waiting in the queue and otherwise falls
 * back to the data already stored on the order under the "UniversalCommunicator" key. Dispose
 * cancels the shared token, which ends the loop, and clears whatever is still queued.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Models;
// ReSharper disable All

namespace UniversalCommunicatorPlugin.App.Services
{
    /// <inheritdoc />
    internal class FiscalDataService : IFiscalDataService, IDisposable
    {
        /// <summary>
        /// Only Dispose(true) cancels this token. The loop checks it once per pass, so a pass
        /// already sleeping still finishes its ten-second wait.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private readonly SourceCache<SendExternalData, Guid> _saleResponseCache;

        public FiscalDataService()
        {
            // Entries are keyed by order id, so a second AddFiscalInfo for the same order replaces
            // the queued data instead of queuing another write.
            _saleResponseCache = new SourceCache<SendExternalData, Guid>(x => x.Order);

            // Background task read data from fiscalization sale and write it in sales orders 
            Task.Run(() =>
            {
                AddedInfoToOrder(_tokenSource.Token);
            }, _tokenSource.Token);
        }

        /// <summary>
        /// Background task read data from fiscalization sale and write it in sales orders 
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>Task</returns>
        private async Task AddedInfoToOrder(CancellationToken cancellationToken)
        {
            // An entry that fails stays in the cache and is retried on the next pass, ten seconds
            // later, with no retry limit.
            while (!cancellationToken.IsCancellationRequested)
            {
                // Take all info from cache, find order by id and write data to it
                foreach (var item in _saleResponseCache.Items)
                {
                    IOrder? order = null;
                    try
                    {
                        // A missing order becomes ArgumentNullException so the first handler logs
                        // it, and the entry is kept for a later pass.
                        order = PluginContext.Operations.GetOrderById(item.Order) ?? throw new ArgumentNullException("order", $"Не удалось найти запрашиваемый заказ по OrderId {item.Order}");

                        var session = PluginContext.Operations.CreateEditSession();
                        // The edit session's change takes effect only on SubmitChanges, and
                        // removal comes after it, so an entry is dropped only once its data was
                        // submitted.
                        session.AddOrderExternalData(item.Key, item.ExternalData, false, order);
                        session.SubmitChanges();

                        // Only the entry that was written leaves the queue: newer data added
                        // meanwhile for the same order stays for the next pass.
                        _saleResponseCache.Edit(cache =>
                        {
                            if (cache.Lookup(item.Order) is { HasValue: true } queued && queued.Value == item)
                                cache.Remove(item.Order);
                        });
                    }
                    catch (ArgumentNullException ex)
                    {
                        PluginContext.Logger.Information(ex, "При попытки записи данных фискализации произошел сбой: {0}", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Logger.Information(ex, "При попытки записи данных фискализации в заказ {0}:{1} произошел сбой: {2}", order?.Number, item.Order, ex.Message);
                    }
                }

                // Blocks the thread for ten seconds between passes, and the token is not checked
                // during the wait.
                Thread.Sleep(TimeSpan.FromSeconds(10));
            }
        }

        /// <inheritdoc />
        public void AddFiscalInfo(SendExternalData info)
        {
            _saleResponseCache.AddOrUpdate(info);
        }

        /// <inheritdoc />
        public SaleResponseInfo? GetFiscalInfo(Guid orderId)
        {
            try
            {
                // A queued entry takes priority over stored order data, so data not yet written to
                // the order is still returned.
                var external = _saleResponseCache.Items?.FirstOrDefault(q => q.Order == orderId);
                if (external is not null)
                {
                    return external.ExternalData.JsonToObject<SaleResponseInfo>();
                }

                var order = PluginContext.Operations.GetOrderById(orderId) ?? throw new ArgumentNullException("orderId", $"Не удалось найти запрашиваемый заказ с id - {orderId}");
                // Returns null when the order has nothing stored under that key.
                return PluginContext.Operations.TryGetOrderExternalDataByKey(order, "UniversalCommunicator")?.JsonToObject<SaleResponseInfo>();
            }
            catch (ArgumentNullException ex)
            {
                PluginContext.Logger.Error(ex, "При запросе данных фискализация для заказа произошел сбой {0}", ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Logger.Error(ex, "При запросе данных фискализация для заказа произошел не предвиденный сбой {0}", ex.Message);
            }

            // Failures are logged and reported as null, which callers cannot tell apart from an
            // order with no fiscal data.
            return null;
        }

        #region Dispose 

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Cancelling ends the background loop, and clearing drops entries not yet
                    // written to their orders.
                    _tokenSource.Cancel();
                    _saleResponseCache.Clear();
                }
                disposedValue = true;
            }
        }

        ~FiscalDataService()
        {
             // With false, neither cancel nor clear runs, so the finalizer only marks the instance
             // disposed.
             Dispose(false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
