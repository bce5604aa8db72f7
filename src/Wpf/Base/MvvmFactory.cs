using System.ComponentModel;
using System.Windows;

namespace UniversalCommunicatorPlugin.App.Wpf.Base
{
    /// <summary>
    /// Связывает модель, view model и представление в окно
    /// </summary>
    internal static class MvvmFactory
    {
        public static Window CreateWindow(INotifyPropertyChanged model, BaseViewModel viewModel, Window view)
        {
            viewModel.Model = model;
            viewModel.Window = view;
            view.DataContext = viewModel;
            return view;
        }
    }
}
