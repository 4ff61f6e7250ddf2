/*
 * Adapts delegates to ICommand so bound controls can run an action. CanExecute is true when no
 * predicate was given. CanExecuteChanged fires only when RaiseCanExecuteChanged is called, so
 * callers must invoke it whenever the state the predicate reads has changed.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace BelvoNor.Helpers.WPF
{
    public class DelegateCommand : ICommand
    {
        private readonly Predicate<object> m_canexec;
        private readonly Action<object> m_exec;

        public DelegateCommand(Action<object> execute, Predicate<object> canexecute)
        {
            this.m_exec = execute;
            this.m_canexec = canexecute;
        }

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public event EventHandler CanExecuteChanged;
        
        public bool CanExecute(object parameter)
        {
            return m_canexec == null || m_canexec(parameter);
        }

        public void Execute(object parameter)
        {
            m_exec(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
