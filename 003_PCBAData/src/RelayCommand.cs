using System;
using System.Windows.Input;

namespace PCBA
{
    /// <summary>
    /// Command that runs an action, enabled while its canExecute function (if any) answers true.
    /// The view-models call RaiseCanExecuteChanged when what the function reads has changed.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields
        private readonly Action execute;
        private readonly Func<bool> canExecute;
        #endregion Fields

        public RelayCommand(Action execute) : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
