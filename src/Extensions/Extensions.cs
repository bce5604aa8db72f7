using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Xml.Serialization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Models;

namespace UniversalCommunicatorPlugin.App.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Десериализовать xml строку в заданный тип
        /// </summary>
        public static T FromXml<T>(this string source)
            where T : class
        {
            using (var reader = new StringReader(source))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Освободить объект вместе с контейнером
        /// </summary>
        public static T DisposeWith<T>(this T disposable, CompositeDisposable disposables)
            where T : IDisposable
        {
            disposables.Add(disposable);
            return disposable;
        }

        /// <summary>
        /// Сумма в тийинах
        /// </summary>
        public static long toTiins(this decimal sum) => (long)Math.Round(sum * 100, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Добавить условие в запрос, только если condition истинно
        /// </summary>
        public static IQueryable<T> If<T>(this IQueryable<T> source, bool condition, Expression<Func<T, bool>> predicate) =>
            condition ? source.Where(predicate) : source;
    }

    public static class OrderExtensions
    {
        /// <summary>
        /// Внешние данные заказа по ключу, либо null
        /// </summary>
        public static string TryGetOrderExternalDataByKey(this IOrder order, string key) =>
            PluginContext.Operations.TryGetOrderExternalDataByKey(order, key);

        /// <summary>
        /// Запросить у кассира номер заказа и найти заказ
        /// </summary>
        public static IOrder RequestOrderByNumber(this IViewManager viewManager)
        {
            var number = viewManager.ShowKeypadDialog("Введите номер заказа")
                ?? throw new OperationCanceledException("Номер заказа не был введен");
            return PluginContext.Operations.GetOrders().FirstOrDefault(order => order.Number == number)
                ?? throw new ArgumentException($"Заказ №{number} не найден");
        }

        /// <summary>
        /// Фискализировать чек продажи и передать ответ UniversalCommunicator на запись в заказ
        /// </summary>
        public static SaleResponseInfo SaleOrder(this IUniversalCommunicatorClient client, IFiscalDataService fiscalDataService, SaleRequest request, Guid orderId)
        {
            var fiscalInfo = client.Sale(request);
            fiscalDataService.AddFiscalInfo(new SendExternalData
            {
                Key = "UniversalCommunicator",
                ExternalData = fiscalInfo.StringToJson(),
                Order = orderId
            });
            return fiscalInfo;
        }
    }
}
