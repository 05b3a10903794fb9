using System;
using System.Windows.Input;
using System.Windows.Controls;

namespace traffic4all.MVVMSupport
{
    /// <summary>
    /// ICommand that runs a delegate. With no predicate the command can always run.
    /// CanExecuteChanged fires only when RaiseCanExecuteChanged is called.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private Predicate<object> _canExecute;
        private Action<object> _method;

        public event EventHandler CanExecuteChanged;

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="method">The method.</param>
        /// <remarks></remarks>
        public DelegateCommand(Action<object> method) 
            : this(method, null)
        {
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="canExecute">if set to <c>true</c> [can execute].</param>
        /// <remarks></remarks>
        public DelegateCommand(Action<object> method, Predicate<object> canExecute)
        {
            _method = method;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand membres
        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">
        /// Data used by the command. If the command does not require data to be passed, this object can be set to null.
        /// </param>
        public bool CanExecute(object parameter)
        {
            // No predicate? Then everything executes just fine
            if (_canExecute == null)
                return true;

            return _canExecute(parameter);
        }


        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">
        /// Data used by the command. If the command does not require data to be passed, this object can be set to null.
        /// </param>
        public void Execute(object parameter)
        {
            // No null check: a command built with a null method throws here.
            _method(parameter);
        }

        /// <summary>
        /// Raises the <see cref="E:CanExecuteChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        /// <remarks></remarks>
        protected virtual void OnCanExecuteChanged(EventArgs e)
        {
            // The handler is copied to a local first, so a subscriber removed by another thread
            // between the check and the call can't cause a null call.
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the can execute changed event.
        /// </summary>
        /// <remarks></remarks>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged(EventArgs.Empty);
        }

        #endregion
    }
}
