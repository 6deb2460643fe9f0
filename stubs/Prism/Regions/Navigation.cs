// Stand-in for Prism 6 (not served here): navigation parameters, context, result and the INavigationAware contracts.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Regions
{
    /// <summary>
    /// Named values handed to the navigation target; the indexer gives null for a name that is absent.
    /// </summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// The value added under <paramref name="key"/> (the first one), or null.
        /// </summary>
        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                {
                    if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Adds a value.
        /// </summary>
        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One navigation request: the region's navigation service, the target and its parameters.
    /// </summary>
    public class NavigationContext
    {
        /// <summary>
        /// A context; null parameters become an empty set.
        /// </summary>
        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters parameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            Parameters = parameters ?? new NavigationParameters();
        }

        /// <summary>
        /// The navigation service of the region navigated (null when there is no such region).
        /// </summary>
        public IRegionNavigationService NavigationService { get; }

        /// <summary>
        /// The navigation target: the name of the view.
        /// </summary>
        public Uri Uri { get; }

        /// <summary>
        /// The parameters handed to the target.
        /// </summary>
        public NavigationParameters Parameters { get; }
    }

    /// <summary>
    /// The outcome of a navigation: true when done, false when refused or failed (then <see cref="Error"/> says why).
    /// </summary>
    public class NavigationResult
    {
        /// <summary>
        /// A result without error.
        /// </summary>
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        /// <summary>
        /// A failed result.
        /// </summary>
        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        /// <summary>
        /// The request.
        /// </summary>
        public NavigationContext Context { get; }

        /// <summary>
        /// True when the navigation was done.
        /// </summary>
        public bool? Result { get; }

        /// <summary>
        /// What made the navigation fail, or null.
        /// </summary>
        public Exception Error { get; }
    }

    /// <summary>
    /// Implemented by a view or its DataContext to take part in navigation.
    /// </summary>
    public interface INavigationAware
    {
        /// <summary>
        /// Called once the view is the active view of the region.
        /// </summary>
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>
        /// Whether this existing view may serve the request instead of a new one.
        /// </summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        /// <summary>
        /// Called when the region navigates away from the view.
        /// </summary>
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>
    /// Implemented by an active view or its DataContext that may refuse to be navigated away from.
    /// </summary>
    public interface IConfirmNavigationRequest : INavigationAware
    {
        /// <summary>
        /// Answers, now or later, through <paramref name="continuationCallback"/>: true lets the navigation go on.
        /// </summary>
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }
}
