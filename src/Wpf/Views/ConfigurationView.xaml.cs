using System.Windows;

using Resto.Front.Api.UI;

using UniversalCommunicatorPlugin.App.Wpf.Base;
using UniversalCommunicatorPlugin.App.Wpf.Models;
using UniversalCommunicatorPlugin.App.Wpf.ViewModels;

namespace UniversalCommunicatorPlugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView :
        Window
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ConfigurationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Создает окно конфигурации для плагина
        /// </summary>
        /// <param name="viewManager">Менеджер представлений для русификации выбора файлов</param>
        /// <returns>Окно конфигурации для плагина</returns>
        public static Window Generator(IViewManager viewManager)
        {
            // View
            var view = new ConfigurationView();

            // Model
            var model = new ConfigurationModel(viewManager);

            // ViewModel
            var viewModel = new ConfigurationViewModel(model);

            // Создаем окно конфигурации
            return MvvmFactory
                .CreateWindow(model: model,
                viewModel: viewModel,
                view: view);
        }
    }
}
