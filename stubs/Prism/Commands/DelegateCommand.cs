// Stand-in for Prism 6's DelegateCommand / DelegateCommand<T> (Prism is not served here).
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Invokes handlers on the calling thread, where Prism's version moves them to the UI
        /// thread.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) { return CanExecuteCore(parameter); }

        void ICommand.Execute(object parameter) { ExecuteCore(parameter); }

        protected abstract bool CanExecuteCore(object parameter);

        protected abstract void ExecuteCore(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            if (executeMethod == null || canExecuteMethod == null)
                throw new ArgumentNullException(nameof(executeMethod));
            execute = executeMethod;
            canExecute = canExecuteMethod;
        }

        public void Execute() { execute(); }

        public bool CanExecute() { return canExecute(); }

        protected override bool CanExecuteCore(object parameter) { return CanExecute(); }

        protected override void ExecuteCore(object parameter) { Execute(); }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, o => true) { }

        /// <summary>
        /// Accepts any T here, value types included; Prism's constructor throws
        /// InvalidCastException when T is a non-nullable value type.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null || canExecuteMethod == null)
                throw new ArgumentNullException(nameof(executeMethod));
            execute = executeMethod;
            canExecute = canExecuteMethod;
        }

        public void Execute(T parameter) { execute(parameter); }

        public bool CanExecute(T parameter) { return canExecute(parameter); }

        protected override bool CanExecuteCore(object parameter) { return CanExecute((T)parameter); }

        protected override void ExecuteCore(object parameter) { Execute((T)parameter); }
    }
}
