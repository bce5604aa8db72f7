using System.ComponentModel;
using System.Windows;

namespace UniversalCommunicatorPlugin.App.Wpf.Base
{
    /// <summary>
    /// Базовая view model: модель, окно и передача изменений свойств модели в представление
    /// </summary>
    internal abstract class BaseViewModel :
        INotifyPropertyChanged
    {
        private INotifyPropertyChanged _model;

        /// <summary>
        /// Модель, изменения свойств которой передаются представлению
        /// </summary>
        public INotifyPropertyChanged Model
        {
            get => _model;
            set
            {
                if (_model is not null)
                    _model.PropertyChanged -= OnModelPropertyChanged;
                _model = value;
                if (_model is not null)
                    _model.PropertyChanged += OnModelPropertyChanged;
            }
        }

        /// <summary>
        /// Окно представления
        /// </summary>
        public Window Window { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) =>
            PropertyChanged?.Invoke(this, e);
    }
}
