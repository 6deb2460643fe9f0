/*
 * Keeps per-property validation messages from a FluentValidation validator and exposes them
 * through INotifyDataErrorInfo. Every change of a named property reruns the whole validator and
 * rebuilds the error dictionary before the change notification goes out, so bindings that read
 * errors see the new state. ValidateProperty reruns only one property's rules and returns its
 * messages as one string. Every read and write of the error dictionary happens under a lock on
 * that dictionary. GetErrors and HasErrors hold that lock while GetErrorsCollection takes it
 * again, which works because Monitor locks are reentrant. ErrorsChanged is raised only through
 * OnErrorsChanged, which nothing in this class calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using FluentValidation;
using Prism.Mvvm;

namespace VBECS.ClientDomain
{
    public class ValidatableBindableBase : BindableBase, INotifyDataErrorInfo
    {
        private readonly IValidator _validator;

        public ValidatableBindableBase(IValidator validator)
        {
            _validator = validator;
            ThrowOnInvalidPropertyName = false;
            _propertyErrors = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Maps a property name to its current messages. ValidateAllProperties adds only names that
        /// have errors, while ValidateProperty adds a name even when its list ends up empty.
        /// </summary>
        private Dictionary<string, List<string>> _propertyErrors { get; set; }

        /// <summary>
        /// Set to false in the constructor and only privately settable, so only an override can
        /// make VerifyPropertyName throw.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // A null or empty name skips validation, but the change notification is still raised.
            if (!string.IsNullOrEmpty(propertyName))
            {
                ValidateAllProperties();
            }
            base.OnPropertyChanged(propertyName);
        }

        public virtual string ValidateProperty(string propertyName, object value)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // The name is looked up on the runtime type, so a property declared on a subclass
            // counts.
            if (GetType().GetRuntimeProperty(propertyName) == null)
            {
                throw new ArgumentException("Invalid property name", propertyName);
            }

            // The member-name selector limits the validator run to the rules for this one
            // property.
            var context = new ValidationContext<object>(this, new FluentValidation.Internal.PropertyChain(), new FluentValidation.Internal.MemberNameValidatorSelector(new[] { propertyName }));
            ICollection<string> errors;
            lock (_propertyErrors)
            {
                if (!_propertyErrors.ContainsKey(propertyName))
                {
                    _propertyErrors.Add(propertyName, new List<string>());
                }

                // The stored list is cleared and refilled in place, so a list that GetErrors
                // handed out earlier for this name shows the new messages.
                errors = _propertyErrors[propertyName];
                if (errors != null)
                {
                    errors.Clear();
                }

                _validator.Validate(context).Errors.ForEach(error => errors.Add(error.ErrorMessage));
            }

            // Example: the messages "Required" and "Too long" come back as "Required\nToo long",
            // and no messages give an empty string.
            return GetErrorsFromCollection(errors);
        }

        public void ValidateAllProperties()
        {
            lock (_propertyErrors)
            {
                var result = _validator.Validate(new ValidationContext<object>(this));
                // Every list is replaced by a new one, so lists handed out earlier no longer
                // follow this property.
                _propertyErrors.Clear();
                // Filled in place: the dictionary is also the lock of its readers
                foreach (var group in result.Errors.GroupBy(error => error.PropertyName))
                {
                    _propertyErrors.Add(group.Key, group.Select(x => x.ErrorMessage).ToList());
                }
            }
        }

        /// <summary>
        /// Adds a newline after each message and then trims the trailing newlines. A null
        /// collection gives an empty string.
        /// </summary>
        private static string GetErrorsFromCollection(ICollection<string> errorCollection)
        {
            var errors = "";
            if (errorCollection != null)
            {
                foreach (var error in errorCollection)
                {
                    errors = errors + error + "\n";
                }

                if (!string.IsNullOrWhiteSpace(errors))
                {
                    errors = errors.TrimEnd('\n');
                }
            }
            return errors;
        }

        /// <summary>
        /// Returns the live list for a stored name, a new flattened list for a null name, and null
        /// for any other name. An empty string is looked up as an ordinary key.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            ICollection<string> errors;
            lock (_propertyErrors)
            {
                errors = GetErrorsCollection(propertyName);
            }
            return errors;
        }

        public bool HasErrors
        {
            get
            {
                var hasErrors = false;
                lock (_propertyErrors)
                {
                    // A key counts only when its list is non-empty, because ValidateProperty can
                    // leave empty lists behind.
                    foreach (var key in _propertyErrors.Keys)
                    {
                        var errors = GetErrorsCollection(key);
                        if (errors != null && errors.Count > 0)
                        {
                            hasErrors = true;
                            break;
                        }
                    }
                }
                return hasErrors;
            }
        }

        public ICollection<string> GetErrorsCollection(string propertyName)
        {
            lock (_propertyErrors)
            {
                if (propertyName == null)
                {
                    // A null name gathers every message of every property into a new list.
                    return _propertyErrors.SelectMany(x => x.Value).ToList();
                }

                if (_propertyErrors.ContainsKey(propertyName))
                {
                    return _propertyErrors[propertyName];
                }
            }
            return null;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Calls to this method are removed from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Uses TypeDescriptor rather than reflection. While ThrowOnInvalidPropertyName is
            // false, an unknown name is ignored.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                var message = "Invalid property name: " + propertyName;
                if (ThrowOnInvalidPropertyName)
                {
                    throw new ArgumentOutOfRangeException(message);
                }
            }
        }
    }
}
