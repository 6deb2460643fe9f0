// Stand-in for Prism 6 (not served here): BindableBase, the INotifyPropertyChanged base of the view models.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Prism.Mvvm
{
    /// <summary>
    /// Base class for models that notify property changes. Every notification goes through
    /// <see cref="OnPropertyChanged(string)"/>, then <see cref="OnPropertyChanged(PropertyChangedEventArgs)"/>,
    /// so subclasses can override either.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and notifies, unless it equals the stored one.
        /// </summary>
        /// <returns>False when the value was equal to the stored one.</returns>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Notifies that the named property changed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Notifies that the named property changed, through <see cref="OnPropertyChanged(string)"/>.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Notifies that the property named by the expression (<c>() => Property</c>) changed.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (!(propertyExpression?.Body is MemberExpression member))
            {
                throw new ArgumentException("The expression must name a property, as in () => Property.", nameof(propertyExpression));
            }

            OnPropertyChanged(member.Member.Name);
        }
    }
}
