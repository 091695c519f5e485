/*
 * Wraps an action and an optional predicate as a WPF ICommand, casting the untyped command
 * parameter to T before calling either one. The command never raises CanExecuteChanged itself;
 * availability is re-checked through CommandManager's requery mechanism.
 */
using System;
using System.Windows.Input;
using Prism.Regions;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using System.Windows.Threading;
using System.Windows;
using Prism.Mvvm;
using DRAVANIX.Core.Cache;
using DRAVANIX.Core.Logger;

namespace DRAVANIX.Client.Base
{
    public class RelayCommand<T> : ICommand
    {
        #region Fields

        readonly Action<T> _execute = null;
        /// <summary>
        /// A null predicate means CanExecute always returns true.
        /// </summary>
        readonly Predicate<T> _canExecute = null;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
            _execute = execute;
           
        }

        /// <summary>
        /// Creates a new command with conditional execution.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion // Constructors
        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            // A parameter that is not a T makes the cast throw, and for a value-type T a null
            // parameter does too.
            return _canExecute == null ? true : _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own triggers or after CommandManager.InvalidateRequerySuggested.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // CanExecute is not consulted here, so a direct call runs the action even when the
            // predicate returns false.
            _execute((T)parameter);
        }

        #endregion // ICommand Members
    }
}
