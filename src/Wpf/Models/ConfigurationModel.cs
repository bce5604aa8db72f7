/*
 * Holds the values edited in the configuration window. The constructor loads the saved Bellissimo
 * and UniversalCommunicator settings into plain string properties. CheckAccess builds configs from
 * the current, possibly unsaved, values, calls each service in turn, and stores the outcome in the
 * three access statuses. Only those statuses raise PropertyChanged. ConfigSave writes both configs
 * and removes the cached copies from PluginContext.AppCache.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Clients.Bellissimo.Clients;
using Clients.Bellissimo.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Resto.Front.Api.UI;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Wpf.Enums;

namespace UniversalCommunicatorPlugin.App.Wpf.Models
{
    /// <summary>
    /// Модель окна конфигурации: текущие настройки, проверка доступа к сервисам и сохранение
    /// </summary>
    public class ConfigurationModel :
        INotifyPropertyChanged
    {
        private readonly IViewManager _viewManager;
        private AccessStatus _accessMenuItems;
        private AccessStatus _accessOrganization;
        private AccessStatus _accessUniversalCommunicator;

        public ConfigurationModel(IViewManager viewManager)
        {
            _viewManager = viewManager;

            // The configs are read once here; edits change only these properties until ConfigSave
            // writes them back.
            var bellissimoConfig = BellissimoConfigHelper.Load();
            MenuUrl = bellissimoConfig.MenuUrl;
            MenuToken = bellissimoConfig.MenuToken;
            OrganizationUrl = bellissimoConfig.OrganizationUrl;
            OrganizationToken = bellissimoConfig.OrganizationToken;
            TerminalId = bellissimoConfig.TerminalId;

            var universalCommunicatorConfig = UniversalCommunicatorConfigHelper.Load();
            UniversalCommunicatorAddress = universalCommunicatorConfig.Address;
            UniversalCommunicatorToken = universalCommunicatorConfig.Token;
            NotFiscalSource = universalCommunicatorConfig.NotFiscalSource;
        }

        /// <summary>
        /// Auto-properties that raise no PropertyChanged, so a change made from code after binding
        /// is not shown in the view.
        /// </summary>
        public string MenuUrl { get; set; }
        public string MenuToken { get; set; }
        public string OrganizationUrl { get; set; }
        public string OrganizationToken { get; set; }
        public string TerminalId { get; set; }
        public string UniversalCommunicatorAddress { get; set; }
        public string UniversalCommunicatorToken { get; set; }
        public string NotFiscalSource { get; set; }

        public AccessStatus AccessMenuItems
        {
            get => _accessMenuItems;
            set => SetAccess(ref _accessMenuItems, value);
        }

        public AccessStatus AccessOrganization
        {
            get => _accessOrganization;
            set => SetAccess(ref _accessOrganization, value);
        }

        public AccessStatus AccessUniversalCommunicator
        {
            get => _accessUniversalCommunicator;
            set => SetAccess(ref _accessUniversalCommunicator, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Проверяет каждый сервис с введенными значениями
        /// </summary>
        public void CheckAccess()
        {
            var bellissimoConfig = GetBellissimoConfig();
            // A non-null menu counts as Available. An exception inside the client is turned into
            // Unavailable by Check instead of ending CheckAccess.
            AccessMenuItems = Check(() => new MenuItemsClient(bellissimoConfig).GetMenuItems() is not null);
            // Свой кэш, чтобы организация запрашивалась у сервиса, а не бралась из кэша плагина
            var cache = new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
            // Uses the TerminalId as typed, so a wrong id gives Unavailable even when the service
            // itself is reachable.
            AccessOrganization = Check(() => new OrganizationClient(bellissimoConfig, cache).GetOrganization(TerminalId) is not null);
            // The three checks run one after another on the calling thread, so a slow service
            // delays this check and the status update.
            AccessUniversalCommunicator = Check(() => new UniversalCommunicatorClient(GetUniversalCommunicatorConfig()).CheckConnection());
        }

        /// <summary>
        /// Адреса составляют Uri, токены и идентификатор терминала не пусты
        /// </summary>
        public bool CanCheckAccess() =>
            new[] { MenuUrl, OrganizationUrl, UniversalCommunicatorAddress }.All(IsServerAddress)
            && new[] { MenuToken, OrganizationToken, UniversalCommunicatorToken, TerminalId }.All(value => !string.IsNullOrWhiteSpace(value));

        /// <summary>
        /// Saving needs only well-formed values, not a successful access check, so settings can be
        /// saved while a service reports Unavailable.
        /// </summary>
        public bool CanConfigSave() => CanCheckAccess();

        /// <summary>
        /// Сохраняет настройки и сбрасывает их из кэша, чтобы плагин сразу работал с новыми
        /// </summary>
        public void ConfigSave()
        {
            // Both files are written before the cache entries are removed, so the next lookup
            // under these keys cannot find the old settings.
            BellissimoConfigHelper.Save(GetBellissimoConfig());
            UniversalCommunicatorConfigHelper.Save(GetUniversalCommunicatorConfig());
            PluginContext.AppCache.Remove("BellissimoConfig");
            PluginContext.AppCache.Remove("UniversalCommutatorConfig");
        }

        /// <summary>
        /// A new object is built from the current property values on each call, for both checking
        /// and saving.
        /// </summary>
        private BellissimoConfig GetBellissimoConfig() => new BellissimoConfig
        {
            MenuUrl = MenuUrl,
            MenuToken = MenuToken,
            OrganizationUrl = OrganizationUrl,
            OrganizationToken = OrganizationToken,
            TerminalId = TerminalId
        };

        private UniversalCommutatorConfig GetUniversalCommunicatorConfig() => new UniversalCommutatorConfig
        {
            Address = UniversalCommunicatorAddress,
            Token = UniversalCommunicatorToken,
            NotFiscalSource = NotFiscalSource
        };

        /// <summary>
        /// Turns a check into a status. False, for example from CheckConnection, gives Unavailable,
        /// and so does any exception, which is also logged as a warning.
        /// </summary>
        private static AccessStatus Check(Func<bool> check)
        {
            try
            {
                return check() ? AccessStatus.Available : AccessStatus.Unavailable;
            }
            catch (Exception exception)
            {
                PluginContext.Logger.Warning(exception, "Проверка доступа не прошла: {Message}", exception.Message);
                return AccessStatus.Unavailable;
            }
        }

        private static bool IsServerAddress(string value)
        {
            if (value is null)
                return false;
            try
            {
                _ = new UriBuilder(value);
                return true;
            }
            catch (UriFormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Assigns and raises PropertyChanged even when the value is unchanged. CallerMemberName
        /// supplies the property name, so the AccessOrganization setter reports
        /// "AccessOrganization".
        /// </summary>
        private void SetAccess(ref AccessStatus field, AccessStatus value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
