// Stand-in for Prism 6 (not served here): the region behind a ContentControl or an ItemsControl.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    /// <summary>
    /// A region over a ContentControl (one active view: its Content) or an ItemsControl
    /// (its ItemsSource is the views, all active).
    /// </summary>
    internal sealed class Region : IRegion
    {
        private readonly ObservableCollection<object> _views = new ObservableCollection<object>();
        private readonly ContentControl _contentControl;

        public Region(string name, DependencyObject host, RegionManager regionManager)
        {
            Name = name;
            if (host is ContentControl contentControl)
            {
                _contentControl = contentControl;
            }
            else if (host is ItemsControl itemsControl)
            {
                itemsControl.ItemsSource = _views;
            }
            else
            {
                throw new InvalidOperationException($"Region '{name}': a region must be a ContentControl or an ItemsControl, not a {host.GetType().Name}.");
            }

            Views = new ViewsCollection(_views);
            ActiveViews = new ViewsCollection(GetActiveViews());
            NavigationService = new RegionNavigationService(this, regionManager);
        }

        public string Name { get; }

        public IViewsCollection Views { get; }

        public IViewsCollection ActiveViews { get; }

        public IRegionNavigationService NavigationService { get; }

        public object Add(object view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (_views.Contains(view))
            {
                throw new InvalidOperationException($"Region '{Name}' already holds this view.");
            }

            _views.Add(view);
            if (_contentControl != null && !_views.Contains(_contentControl.Content))
            {
                _contentControl.Content = view;
            }

            return view;
        }

        public void Remove(object view)
        {
            if (!_views.Remove(view))
            {
                throw new ArgumentException($"Region '{Name}' does not hold this view.", nameof(view));
            }

            Deactivate(view);
        }

        public void Activate(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException($"Region '{Name}' does not hold this view.", nameof(view));
            }

            if (_contentControl != null)
            {
                _contentControl.Content = view;
            }
        }

        /// <summary>
        /// Calling this on an ItemsControl region does nothing here, whereas Prism's all-active
        /// ItemsControl region throws InvalidOperationException on Deactivate.
        /// </summary>
        public void Deactivate(object view)
        {
            if (_contentControl != null && ReferenceEquals(_contentControl.Content, view))
            {
                _contentControl.Content = null;
            }
        }

        private IEnumerable<object> GetActiveViews()
        {
            if (_contentControl == null)
            {
                foreach (var view in _views)
                {
                    yield return view;
                }
            }
            else if (_contentControl.Content != null && _views.Contains(_contentControl.Content))
            {
                yield return _contentControl.Content;
            }
        }

        /// <summary>
        /// Only enumerates its source and raises no CollectionChanged, unlike Prism, whose
        /// IViewsCollection is an INotifyCollectionChanged.
        /// </summary>
        private sealed class ViewsCollection : IViewsCollection
        {
            private readonly IEnumerable<object> _source;

            public ViewsCollection(IEnumerable<object> source)
            {
                _source = source;
            }

            public IEnumerator<object> GetEnumerator()
            {
                return _source.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
