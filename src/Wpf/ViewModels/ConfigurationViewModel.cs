using System;
using System.Windows;

using Awesome.Iiko.ViewSession;

using Microsoft.Win32;

using UniversalCommunicatorPlugin.App.Wpf.Base;

using UniversalCommunicatorPlugin.App.Wpf.Enums;
using UniversalCommunicatorPlugin.App.Wpf.Models;

namespace UniversalCommunicatorPlugin.App.Wpf.ViewModels
{
    /// <summary>
    /// View model для настроек
    /// </summary>
    internal class ConfigurationViewModel :
        BaseViewModel
    {
        /// <summary>
        /// Модель на которой основывается вьюмодель
        /// </summary>
        public new ConfigurationModel Model => base.Model as ConfigurationModel;

        #region Type Handlers

        /// <summary>
        /// Токен к API UniversalCommunicator
        /// </summary>
        public string UniversalCommunicatorToken
        {
            get => Model?.UniversalCommunicatorToken;
            set => Model.UniversalCommunicatorToken = value;
        }

        /// <summary>
        /// Адрес к API UniversalCommunicator
        /// </summary>
        public string UniversalCommunicatorAddress
        {
            get => Model?.UniversalCommunicatorAddress;
            set => Model.UniversalCommunicatorAddress = value;
        }

        /// <summary>
        /// Адрес к API меню
        /// </summary>
        public string MenuUrl
        {
            get => Model?.MenuUrl;
            set => Model.MenuUrl = value;
        }

        /// <summary>
        /// Токен к API меню
        /// </summary>
        public string MenuToken
        {
            get => Model?.MenuToken;
            set => Model.MenuToken = value;
        }

        /// <summary>
        /// Адрес к API организаций
        /// </summary>
        public string OrganizationUrl
        {
            get => Model?.OrganizationUrl;
            set => Model.OrganizationUrl = value;
        }

        /// <summary>
        /// Токен к API организаций
        /// </summary>
        public string OrganizationToken
        {
            get => Model?.OrganizationToken;
            set => Model.OrganizationToken = value;
        }

        /// <summary>
        /// Идентификатор модуля UM на точке
        /// </summary>
        public string TerminalId
        {
            get => Model?.TerminalId;
            set => Model.TerminalId = value;
        }

        /// <summary>
        /// Доступ к сервису меню
        /// </summary>
        public AccessStatus AccessMenuItems
        {
            get => Model?.AccessMenuItems ?? AccessStatus.None;
            set => Model.AccessMenuItems = value;
        }

        /// <summary>
        /// Доступ к сервису организаций
        /// </summary>
        public AccessStatus AccessOrganization
        {
            get => Model?.AccessOrganization ?? AccessStatus.None;
            set => Model.AccessOrganization = value;
        }

        /// <summary>
        /// Доступ к сервису UniversalCommunicator
        /// </summary>
        public AccessStatus AccessUniversalCommunicator
        {
            get => Model?.AccessUniversalCommunicator ?? AccessStatus.None;
            set => Model.AccessUniversalCommunicator = value;
        }

        /// <summary>
        /// Источник нефискальных чеков
        /// </summary>
        public string NotFiscalSource
        {
            get => Model?.NotFiscalSource ?? string.Empty;
            set => Model.NotFiscalSource = value;
        }

        /// <summary>
        /// Команда для проверки доступа к службам
        /// </summary>
        public RelayCommand CheckAccessCommand
        {
            get => new RelayCommand(Model.CheckAccess, Model.CanCheckAccess);
        }

        /// <summary>
        /// Команда применения данных в конфигурации
        /// </summary>
        public RelayCommand ApplyCommand
        {
            get => new RelayCommand(Model.ConfigSave, Model.CanConfigSave);
        }

        /// <summary>
        /// Команда закрытия окна конфигурации
        /// </summary>
        public RelayCommand CloseCommand
        {
            get => new RelayCommand(Window.Close);
        }

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="model">Модель конфигурации</param>
        public ConfigurationViewModel(ConfigurationModel model)
        {
            base.Model = model;
        }
    }
}
