/*
 * Wraps an action and an optional predicate as a WPF ICommand, so view models can bind controls to
 * methods.
 */
using System;
using System.Windows.Input;

namespace ELSAZO.App.ViewModels
{
    /// <summary>
    /// 실행할 동작과 실행 가능 여부로 만드는 ICommand입니다.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> _execute;
        private readonly Predicate<object?>? _canExecute;

        public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are passed to WPF's CommandManager, which raises them whenever input may change
        /// whether commands can run; this class never raises the event itself.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// With no predicate, the command can always run.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object? parameter) => _execute(parameter);
    }
}
