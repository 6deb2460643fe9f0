/*
 * Bindable navigation-bar button holding fixed display data, a target region name, view URIs and
 * flags. It also holds two mutable states, IsActive and CanExecute, which raise change
 * notifications for bound views. The constructor requires a non-empty list of view URIs.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;
using Prism.Mvvm;

namespace VBECS.Contract.Models
{
    public class NavigationButton: BindableBase
    {
        #region Fields

        private bool _isActive;
        private bool _canExecute;

        #endregion

        #region Constructors

        public NavigationButton(string caption, string description, string icon, string targetRegionName,
                                IList<Uri> viewUris, bool isActive, bool requiresVistA, bool canExecute, bool vbecsExclusive, int sortOrder)
        {
            // A null or empty viewUris throws ArgumentException, and the reported parameter name
            // is ViewUris, the property's name.
            if (viewUris == null || viewUris.Count == 0)
            {
                throw new ArgumentException("At least one view Url is required", nameof(ViewUris));
            }

            Caption = caption;
            Description = description;
            Icon = icon;
            // The list is stored as given, not copied, so the caller's later changes show through
            // ViewUris.
            ViewUris = viewUris;
            TargetRegionName = targetRegionName;
            // IsActive and CanExecute are assigned through their setters, so SetProperty runs here
            // as well.
            IsActive = isActive;
            RequiresVistA = requiresVistA;
            CanExecute = canExecute;
            SortOrder = sortOrder;
            VbecsExclusive = vbecsExclusive;
        }

        #endregion

        #region Properties

        public bool VbecsExclusive { get; }

        public bool RequiresVistA { get; }

        public string Icon { get; }

        public string Description { get; }

        public string Caption { get; }

        public int SortOrder { get; }

        public string TargetRegionName { get; }

        public IList<Uri> ViewUris { get; }

        public DelegateCommand GoBack { get; }

        public bool IsActive
        {
            get => _isActive;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
            set => SetProperty(ref _isActive, value);
        }

        public bool CanExecute
        {
            get => _canExecute;
            set => SetProperty(ref _canExecute, value);
        }

        #endregion
    }
}
