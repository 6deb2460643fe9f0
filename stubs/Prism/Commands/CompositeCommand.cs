// Stand-in for Prism 6 (not served here): CompositeCommand, one ICommand that runs every registered command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// A command made of registered commands: it can run when there is at least one and all of them can,
    /// and running it runs each of them in registration order.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _registeredCommands = new List<ICommand>();

        /// <summary>
        /// Raised when a registration changes or a registered command's CanExecuteChanged is raised.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Adds a command; a command can be registered only once, and not in itself.
        /// </summary>
        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (command == this)
            {
                throw new ArgumentException("A CompositeCommand cannot be registered in itself.", nameof(command));
            }

            lock (_registeredCommands)
            {
                if (_registeredCommands.Contains(command))
                {
                    throw new InvalidOperationException("The command is already registered.");
                }

                _registeredCommands.Add(command);
            }

            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        /// <summary>
        /// Removes a command; nothing happens if it was not registered.
        /// </summary>
        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_registeredCommands)
            {
                removed = _registeredCommands.Remove(command);
            }

            if (removed)
            {
                command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
                OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// True when at least one command is registered and every registered command can run.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            var commands = Snapshot();
            // Every registered command counts here. Prism skips inactive IActiveAware commands
            // when built with monitorCommandActivity, which this stub cannot be.
            return commands.Length > 0 && commands.All(command => command.CanExecute(parameter));
        }

        /// <summary>
        /// Runs every registered command, in registration order.
        /// </summary>
        public virtual void Execute(object parameter)
        {
            foreach (var command in Snapshot())
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Raises <see cref="CanExecuteChanged"/>.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        private ICommand[] Snapshot()
        {
            lock (_registeredCommands)
            {
                return _registeredCommands.ToArray();
            }
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }
    }
}
