using System;
using System.Collections.Generic;
using Clients.Bellissimo.Models;

namespace UniversalCommunicatorPlugin.App.Interfaces
{
    /// <summary>
    /// Номенклатура из сервиса меню Bellissimo
    /// </summary>
    public interface INomenclatureService
    {
        /// <summary>
        /// Продукт по идентификатору, либо null
        /// </summary>
        ProductDto GetProduct(Guid productId);

        /// <summary>
        /// Продукты по списку идентификаторов
        /// </summary>
        List<ProductDto> GetProduct(List<Guid> productIds);

        /// <summary>
        /// Запускает загрузку номенклатуры
        /// </summary>
        bool UpdateNomenclature();

        /// <summary>
        /// Загружает номенклатуру и запускает её обновление по таймеру
        /// </summary>
        void Start();

        /// <summary>
        /// Останавливает обновление номенклатуры
        /// </summary>
        void Stop();
    }
}
