using Resto.Front.Api.Data.Orders;
using UniversalCommunicatorClientLibrary.Models;

namespace UniversalCommunicatorPlugin.App.Interfaces
{
    /// <summary>
    /// Преобразует заказ в чек продажи для UniversalCommunicator
    /// </summary>
    public interface IOrderConverter
    {
        /// <summary>
        /// Собирает чек продажи по заказу, исключение если заказ не может быть фискализирован
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="isForce">Не проверять фискальные часы организации</param>
        SaleRequest GetSaleRequest(ref IOrder order, bool isForce = false);
    }
}
