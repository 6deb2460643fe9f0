/*
 * Shows the MappedDivisionViewModel rows as two sorted, filtered views of one collection: unmapped
 * rows as available, and mapped rows. Mapping a row, and any row's IsDirty change, drop both
 * cached views and raise notifications so bindings rebuild them with fresh filters. ActionCommand
 * sends the dirty rows to a caller-supplied function on a background task. A true result makes
 * each row Accept and clears IsDirty; an exception becomes an error toast instead.
 */
using VBECS.Contract.Events;
using VBECS.Contract.Extensions;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models.ToastMessage;
using VBECS.ClientDomain.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using VBECS.Module.ConfigureDivisions.Resources;
using Prism.Commands;
using Prism.Events;
using Microsoft.Practices.ObjectBuilder2;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class OrdersMappingViewModel : UpdateControlViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Receives only the changed rows. Its boolean result decides whether the changes are
        /// committed locally.
        /// </summary>
        private readonly Func<IList<MappedDivisionViewModel>, bool> _actionCommandExt;
        private ICollectionView _availableDivisions;
        private ICollectionView _mappedDivisions;

        public DelegateCommand ActionCommand { get; }
        public DelegateCommand<MappedDivisionViewModel> MapDivisionCommand { get; }

        public OrdersMappingViewModel(IList<MappedDivisionViewModel> divisions, Func<IList<MappedDivisionViewModel>, bool> actionCommandExt, IEventAggregator eventAggregator, IAppSettingsPresenter appSettingsPresenter = null)
             : base(appSettingsPresenter)
        {
            _eventAggregator = eventAggregator;
            Divisions = divisions.ToObservableCollection();
            _actionCommandExt = actionCommandExt;
            ActionCommand = new DelegateCommand(on_action_command);
            MapDivisionCommand = new DelegateCommand<MappedDivisionViewModel>(on_map_division_command);

            // Handlers attach only to the rows present at construction. A row added to Divisions
            // later would not update IsDirty or the views.
            EnumerableExtensions.ForEach(Divisions, d => d.PropertyChanged += on_division_property_changed);
        }

        public ObservableCollection<MappedDivisionViewModel> Divisions { get; }

        public IEnumerable<MappedDivisionViewModel> AvailableDivisions
        {
            get
            {
                // A cached view does not re-run its filter when a row's IsMapped changes. Callers
                // null these fields so the next read builds a new view.
                if (_availableDivisions == null)
                {
                    _availableDivisions = new CollectionViewSource { Source = Divisions }.View;
                    _availableDivisions.SortDescriptions.Add(new SortDescription("DivisionName", ListSortDirection.Ascending));
                    _availableDivisions.Filter = x => !((MappedDivisionViewModel)x).IsMapped;
                }
                return _availableDivisions.Cast<MappedDivisionViewModel>();
            }
        }

        public IEnumerable<MappedDivisionViewModel> MappedDivisions
        {
            get
            {
                if (_mappedDivisions == null)
                {
                    _mappedDivisions = new CollectionViewSource { Source = Divisions }.View;
                    _mappedDivisions.SortDescriptions.Add(new SortDescription("DivisionName", ListSortDirection.Ascending));
                    _mappedDivisions.Filter = x => ((MappedDivisionViewModel)x).IsMapped;
                }
                return _mappedDivisions.Cast<MappedDivisionViewModel>();
            }
        }

        private void on_action_command()
        {
            IsBusy = true;

            Task.Run(() =>
            {
                try
                {
                    // The list is empty when nothing changed. The function is still called.
                    if (_actionCommandExt(Divisions.Where(dr => dr.IsDirty).ToList()))
                    {
                        // Every row is visited, but Accept returns at once for rows that are not
                        // dirty.
                        EnumerableExtensions.ForEach(Divisions, x => x.Accept());
                        IsDirty = false;
                    }
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    // IsDirty is left as it was, so the pending changes stay visible and can be
                    // sent again or reset.
                    _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new ErrorToastMessage(Guid.NewGuid(), "Error", ex.Message), false));
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        private void on_map_division_command(MappedDivisionViewModel division)
        {
            // Null arrives when no available division is selected, and the user is told to pick
            // one.
            if (division == null)
            {
                _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(
                    new AddToastMessageEventPayload(
                        new InformToastMessage(Guid.NewGuid(), "Information", Messages.PleaseFirstSelectADivisionForOrdersMapping, 5000, false),
                        false));

                return;
            }

            division.IsMapped = true;

            // Rebuilt here as well, because setting IsMapped changes IsDirty only when the new
            // value differs from the row's baseline.
            _mappedDivisions = null;
            _availableDivisions = null;

            OnPropertyChanged(() => MappedDivisions);
            OnPropertyChanged(() => AvailableDivisions);
        }

        public override void Reset()
        {
            // Each row that reverts raises IsDirty, which refreshes the aggregate flag and both
            // views through the handler below.
            EnumerableExtensions.ForEach(Divisions, x => x.Reset());
        }

        private void on_division_property_changed(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsDirty")
            {
                // The view model is dirty while any single row differs from its baseline.
                IsDirty = Divisions.Any(x => x.IsDirty);
                _mappedDivisions = null;
                _availableDivisions = null;

                OnPropertyChanged(() => MappedDivisions);
                OnPropertyChanged(() => AvailableDivisions);
            }
        }
    }
}
