using System;
using System.Windows;

namespace renrelio.vbecs.Control
{
    /// <summary>
    /// Extensions for region views and their view models
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Calls the action on the target if it is a <typeparamref name="T"/>, and on its DataContext
        /// (a view's view model) if that is a <typeparamref name="T"/>
        /// </summary>
        public static void Implements<T>(this object target, Action<T> action)
        {
            if (target is T item)
            {
                action(item);
            }

            if ((target as FrameworkElement)?.DataContext is T dataContext)
            {
                action(dataContext);
            }
        }
    }
}
