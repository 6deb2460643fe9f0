// Stand-in for Prism 6 (not served here): the region interfaces (IRegionManager, IRegion, navigation service and journal).
using System;
using System.Collections.Generic;

namespace Prism.Regions
{
    /// <summary>
    /// Knows the regions by name, navigates them and registers views to show in them.
    /// </summary>
    public interface IRegionManager
    {
        /// <summary>
        /// The regions created so far.
        /// </summary>
        IRegionCollection Regions { get; }

        /// <summary>
        /// Navigates the named region to the view named by <paramref name="source"/>.
        /// </summary>
        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback);

        /// <summary>
        /// Navigates the named region to the view named by <paramref name="source"/>, with parameters.
        /// </summary>
        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);

        /// <summary>
        /// Shows a view of this type in the named region, now if it exists and whenever it is created.
        /// </summary>
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    /// <summary>
    /// The regions by name.
    /// </summary>
    public interface IRegionCollection
    {
        /// <summary>
        /// The named region; throws <see cref="KeyNotFoundException"/> when there is none.
        /// </summary>
        IRegion this[string regionName] { get; }

        /// <summary>
        /// Whether a region has this name.
        /// </summary>
        bool ContainsRegionWithName(string regionName);
    }

    /// <summary>
    /// Views of a region.
    /// </summary>
    public interface IViewsCollection : IEnumerable<object>
    {
    }

    /// <summary>
    /// A named place in the UI holding views. In a ContentControl the active view is its Content;
    /// in an ItemsControl every view is shown and active.
    /// </summary>
    public interface IRegion
    {
        /// <summary>
        /// The region's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// All views added.
        /// </summary>
        IViewsCollection Views { get; }

        /// <summary>
        /// The views shown.
        /// </summary>
        IViewsCollection ActiveViews { get; }

        /// <summary>
        /// Navigates this region.
        /// </summary>
        IRegionNavigationService NavigationService { get; }

        /// <summary>
        /// Adds a view (a ContentControl region shows it when it shows nothing yet); returns the view.
        /// </summary>
        object Add(object view);

        /// <summary>
        /// Removes a view.
        /// </summary>
        void Remove(object view);

        /// <summary>
        /// Shows a view added before.
        /// </summary>
        void Activate(object view);

        /// <summary>
        /// Stops showing a view.
        /// </summary>
        void Deactivate(object view);
    }

    /// <summary>
    /// Registers views to show in regions.
    /// </summary>
    public interface IRegionViewRegistry
    {
        /// <summary>
        /// Shows a view of this type, resolved from the container, in the named region, now if it exists and whenever it is created.
        /// </summary>
        void RegisterViewWithRegion(string regionName, Type viewType);
    }

    /// <summary>
    /// Navigates one region.
    /// </summary>
    public interface IRegionNavigationService
    {
        /// <summary>
        /// The region's navigation history.
        /// </summary>
        IRegionNavigationJournal Journal { get; }

        /// <summary>
        /// Navigates to the view named by <paramref name="target"/>; <paramref name="navigationCallback"/> is always called.
        /// </summary>
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// The navigation history of one region.
    /// </summary>
    public interface IRegionNavigationJournal
    {
        /// <summary>
        /// Whether there is an earlier entry.
        /// </summary>
        bool CanGoBack { get; }

        /// <summary>
        /// Navigates to the earlier entry again, with its parameters.
        /// </summary>
        void GoBack();

        /// <summary>
        /// Forgets the history.
        /// </summary>
        void Clear();
    }
}
