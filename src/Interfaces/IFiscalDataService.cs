using System;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Models;

namespace UniversalCommunicatorPlugin.App.Interfaces
{
    /// <summary>
    /// Хранит фискальные данные заказов и записывает их в заказы
    /// </summary>
    public interface IFiscalDataService
    {
        /// <summary>
        /// Ставит данные фискализации в очередь на запись в заказ
        /// </summary>
        void AddFiscalInfo(SendExternalData info);

        /// <summary>
        /// Данные фискализации заказа, либо null если их нет
        /// </summary>
        SaleResponseInfo? GetFiscalInfo(Guid orderId);
    }
}
