/*
 * Turns two optional delegates into a WPF command, so a view model can supply its enabled check
 * and its action without writing a class for each command.
 */
using System;
using System.Windows.Input;

namespace WiFiScanner.Classes.Commands {
    public class SimpleCommand : ICommand {
        public SimpleCommand(Func<object, bool> canExecute = null, Action<object> execute = null) {
            CanExecuteDelegate = canExecute;
            ExecuteDelegate    = execute;
        }

        public Func<object, bool> CanExecuteDelegate { get; set; }

        public Action<object> ExecuteDelegate { get; set; }

        public bool CanExecute(object parameter) {
            // Copied to a local so the null check and the call use the same delegate; a null
            // delegate means the command is always enabled.
            var canExecute = CanExecuteDelegate;
            return canExecute == null || canExecute(parameter);
        }

        /// <summary>
        /// Forwards to CommandManager.RequerySuggested, so WPF rechecks CanExecute on its own after
        /// input and focus changes.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add    => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter) {
            ExecuteDelegate?.Invoke(parameter);
        }
    }
}
