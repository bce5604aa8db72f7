/*
 * An ICommand built from an Action and an optional Func<bool> condition. When there is no
 * condition, CanExecute always returns true. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so WPF decides when to query it again, and the command
 * parameter is ignored.
 */
using System;
using System.Windows.Input;

namespace UniversalCommunicatorPlugin.App.Wpf.Base
{
    /// <summary>
    /// Команда над действием и необязательным условием его доступности
    /// </summary>
    internal class RelayCommand :
        ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// A missing condition gives null here, which ?? turns into true.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();
    }
}
