// Stand-in for Prism 6 (not served here): DelegateCommand and DelegateCommand<T>, ICommands over delegates.
using System;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Base of the delegate commands: raises <see cref="CanExecuteChanged"/> on the
    /// synchronization context the command was created on.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        /// <summary>
        /// Raised when <see cref="CanExecute"/> may answer differently.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Whether the command can run with this parameter.
        /// </summary>
        public abstract bool CanExecute(object parameter);

        /// <summary>
        /// Runs the command with this parameter.
        /// </summary>
        public abstract void Execute(object parameter);

        /// <summary>
        /// Raises <see cref="CanExecuteChanged"/>, posted to the creating thread's context when called from another one.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }

            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
            {
                _synchronizationContext.Post(state => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// A command without parameter that calls an action, optionally guarded by a can-execute function.
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        /// <summary>
        /// A command that can always run.
        /// </summary>
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        /// <summary>
        /// A command that can run when <paramref name="canExecuteMethod"/> says so.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        /// <inheritdoc />
        public override bool CanExecute(object parameter)
        {
            return _canExecuteMethod();
        }

        /// <inheritdoc />
        public override void Execute(object parameter)
        {
            _executeMethod();
        }
    }

    /// <summary>
    /// A command whose parameter is cast to <typeparamref name="T"/> and handed to an action,
    /// optionally guarded by a can-execute function.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        /// <summary>
        /// A command that can always run.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, parameter => true)
        {
        }

        /// <summary>
        /// A command that can run when <paramref name="canExecuteMethod"/> says so for the parameter.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        /// <inheritdoc />
        public override bool CanExecute(object parameter)
        {
            return _canExecuteMethod((T)parameter);
        }

        /// <inheritdoc />
        public override void Execute(object parameter)
        {
            _executeMethod((T)parameter);
        }
    }
}
