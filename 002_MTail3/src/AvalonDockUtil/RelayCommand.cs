using System;
using System.Windows.Input;

namespace AvalonDockUtil
{
    /// <summary>
    /// 処理を実行するだけのコマンド（常に実行可能）
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
