/*
 * Presenter that owns the bindable list of navigation buttons. It adds a button from its display
 * data, target view URIs and flags, and selects one by view name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VBECS.Contract.Models;

namespace VBECS.Contract.Interfaces
{
    public interface INavigationBarPresenter
    {
        ObservableCollection<NavigationButton> NavigationButtons { get; }
        void AddButton(string caption, string description, string icon, IList<Uri> viewUri, bool isActive, bool requiresVistA, bool vbecsExclusive, int sortOrder);
        void SelectButton(string viewName);
    }
}
