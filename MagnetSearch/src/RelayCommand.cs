/*
 * Adapts a delegate to ICommand so a binding can call it: Execute hands the command parameter
 * straight to the stored action.
 */
using System;
using System.Windows.Input;

namespace MagnetSearch
{
    /// <summary>
    /// 把按钮命令转交给视图模型的处理函数，命令始终可执行
    /// </summary>
    public class RelayCommand : ICommand
    {
        Action<object> m_execute;

        public RelayCommand(Action<object> execute)
        {
            m_execute = execute;
        }

        /// <summary>
        /// Handlers are dropped, because CanExecute returns the same value every time.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }
    }
}
