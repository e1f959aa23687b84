// Stand-in for ArcGIS Pro: the command class that the add-in's view models bind their buttons to.
using System;
using System.Windows.Input;

namespace ArcGIS.Desktop.Framework
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute, bool option1 = false, bool option2 = false) : this(p => execute(), canExecute) { }

        public RelayCommand(Action execute, bool canExecute) : this(p => execute(), () => canExecute) { }

        /// <summary>The two options (on this and the first constructor) are taken and not used by the stand-in.</summary>
        public RelayCommand(Action<object> execute, Func<bool> canExecute, bool option1 = false, bool option2 = false)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute(parameter);
    }
}
