using System;

namespace AvalonDockUtil
{
    /// <summary>
    /// 処理を実行するだけのコマンド（常に実行可能）
    /// </summary>
    public class RelayCommand : Livet.Commands.ViewModelCommand
    {
        /// <summary>
        /// Livet's command with no predicate, so CanExecute is always true.
        /// </summary>
        public RelayCommand(Action execute)
            : base(execute)
        {
        }
    }
}
