// Stand-in for Prism's DelegateCommand.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action executeMethod;
        readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod ?? (() => true);
        }

        /// <summary>
        /// Handlers are dropped, so this event never fires, unlike Prism, whose
        /// RaiseCanExecuteChanged raises it.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public void Execute() => executeMethod();

        public bool CanExecute() => canExecuteMethod();

        bool ICommand.CanExecute(object parameter) => CanExecute();

        void ICommand.Execute(object parameter) => Execute();
    }
}
