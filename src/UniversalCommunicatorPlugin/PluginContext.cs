using System;

using Awesome.Iiko.ViewSession;

using Clients.Bellissimo.Interfaces;

using LazyCache;

using Ninject;

using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

using Serilog;

using UniversalCommunicatorPlugin.App.Interfaces;

namespace UniversalCommunicatorPlugin
{
    /// <summary>
    /// Статический класс содержащий в себе точки доступа и дополнения к Ninject контейнеру.
    /// </summary>
    static class PluginContext
    {
        /// <summary>
        /// Интерфейс сервиса операций.
        /// Предоставляет возможность выполнять операции в системе iiko. 
        /// Операции - это предопределенные действия, выполняемые в системе iiko.
        /// </summary>
        public static IOperationService Operations { get; private set; }

        /// <summary>
        /// Интерфейс сервиса уведомлений.
        /// Нельзя использовать до завершения инициализации плагина, т.е. до метода Execute(). 
        /// Если агент хочет это сделать, то в конструкторе он может подписаться на событие IPluginIntegrationService.Initialized,
        /// которое сигнализирует, что инициализация всех агентов этого типа завершена.
        /// В обработчике этого события можно пользоваться сервисом уведомлений.
        /// </summary>
        public static INotificationService Notifications { get; private set; }

        /// <summary>
        /// Интерфейс для проверки прав пользователя на выполнение тех или иных действий в системе iiko.
        /// </summary>
        public static ICredentials Credentials { get; private set; }

        /// <summary>
        /// Интерфейс отвечающий за работу логера 
        /// </summary>
        public static ILogger Logger { get; private set; }

        /// <summary>
        /// Интерфейс отвечающий за работу с лицензированием
        /// </summary>
        public static ILicensingService LicensingServices { get; private set; }

        /// <summary>
        /// Интерфейс сервиса интеграции плагинов
        /// </summary>
        public static IPluginIntegrationService IntegrationService { get; private set; }

        /// <summary>
        /// Провайдер служб
        /// </summary>
        public static IKernel Container { get; private set; }

        /// <summary>
        /// Сервис кэширования
        /// </summary>
        public static IAppCache AppCache { get; private set; }

        /// <summary>
        /// Сервис для сессии
        /// </summary>
        public static IViewSession ViewSession { get; private set; }

        /// <summary>
        /// Сервис загрузки номенклатуры
        /// </summary>
        public static INomenclatureService NomenclatureService { get; private set; }

        /// <summary>
        /// Метод инициализации служб переданных в провайдер плагина
        /// </summary>
        /// <param name="container">Интерфейс контейнера служб</param>
        public static void Initializing(this IKernel container)
        {
            if (container == null)
                throw new NullReferenceException(nameof(container));

            PluginContext.Operations = container.TryGet<IOperationService>()
                ?? throw new ArgumentNullException("Не удалось получить сервис операций iiko");
            PluginContext.Notifications = container.TryGet<INotificationService>();
            PluginContext.Credentials = container.TryGet<ICredentials>();
            PluginContext.IntegrationService = container.TryGet<IPluginIntegrationService>();
            PluginContext.LicensingServices = container.TryGet<ILicensingService>();
            PluginContext.Logger = container.TryGet<ILogger>();
            PluginContext.AppCache = container.TryGet<IAppCache>();
            PluginContext.ViewSession = container.TryGet<IViewSession>();
            PluginContext.NomenclatureService = container.TryGet<INomenclatureService>();
            container.TryGet<IWebSocketClient>()?.Start();
            PluginContext.Container = container;
            PluginContext.NomenclatureService?.Start();
        }
    }
}
