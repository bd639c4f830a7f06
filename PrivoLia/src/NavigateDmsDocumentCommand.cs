/*
 * Opens a DMS document by passing "dms:" plus the parameter text to Process.Start; CanExecute
 * always allows it.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace PrivoLia
{
    public class NavigateDmsDocumentCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            Process.Start("dms:" + parameter.ToString());
        }
    }
}
