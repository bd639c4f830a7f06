using System;
using System.Windows;
using System.Windows.Input;

namespace DE.Zalritec.Torderel.CommonUI.Utils
{
    /// <summary>
    /// ICommand over delegates; a null canExecute means always executable. WPF re-queries
    /// CanExecute on its own (CommandManager), and RaiseCanExecuteChanged asks for it at once,
    /// from any thread.
    /// </summary>
    public class CommandHandler<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;
        private event EventHandler canExecuteChanged;

        public CommandHandler(Action<T> execute, Func<T, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; canExecuteChanged += value; }
            remove { CommandManager.RequerySuggested -= value; canExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute((T)parameter);

        public void Execute(object parameter) => execute((T)parameter);

        public void RaiseCanExecuteChanged()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                canExecuteChanged?.Invoke(this, System.EventArgs.Empty);
            else
                dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
        }
    }
}
