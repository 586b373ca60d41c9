// Stand-in for the Livet MVVM library, written for this project from its callers.
using System;
using System.Windows.Input;

namespace Livet.Commands
{
    /// <summary>
    /// A command without a parameter that runs an action; it can always execute.
    /// </summary>
    public class ViewModelCommand : ListenerCommand<object>
    {
        public ViewModelCommand(Action execute)
            : base(parameter => execute())
        {
            if (execute == null) throw new ArgumentNullException("execute");
        }
    }

    /// <summary>
    /// A command that hands its parameter, as T, to an action; it can always execute.
    /// </summary>
    public class ListenerCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public ListenerCommand(Action<T> execute)
        {
            if (execute == null) throw new ArgumentNullException("execute");
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }
}
