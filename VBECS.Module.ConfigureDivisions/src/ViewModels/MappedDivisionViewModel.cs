/*
 * Tracks one division's mapped flag against the value it had when built. IsDirty is raised
 * whenever the two differ. OnPropertyChanged recomputes IsDirty on each IsMapped change. Reset
 * restores the baseline. Accept commits a change by setting DivisionId and making the current flag
 * the new baseline.
 */
using Prism.Mvvm;
using Prism.Commands;
using System;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class MappedDivisionViewModel : BindableBase
    {
        private bool _isMappedOriginal;
        private bool _isMapped;
        private bool _isDirty;

        public DelegateCommand UnmapDivisionCommand { get; }

        public MappedDivisionViewModel(Guid id, Guid? divisionId, string divisionName, string divisionCode)
        {
            // The baseline for IsDirty and Reset is whether a division id was supplied at
            // construction.
            _isMappedOriginal = divisionId != null;
            IsMapped = divisionId != null;
            Id = id;
            DivisionId = divisionId;
            DivisionName = divisionName;
            DivisionCode = divisionCode;
            UnmapDivisionCommand = new DelegateCommand(on_unmap_division_command);
        }

        private void on_unmap_division_command()
        {
            IsMapped = false;
        }

        public bool IsMapped
        {
            get { return _isMapped; }
            set { SetProperty(ref _isMapped, value); }
        }

        public Guid? DivisionId { get; private set; }

        public Guid Id { get; }

        public string DivisionName { get; }

        public string DivisionCode { get; }

        public string Title
        {
            get
            {
                if (DivisionName != null && DivisionCode != null)
                    return $"{DivisionName} ({DivisionCode})";
                if (DivisionName != null && DivisionCode == null)
                    return $"{DivisionName}";
                if (DivisionName == null && DivisionCode != null)
                    return $"{DivisionCode}";
                // Returns an empty string when both name and code are null.
                return "";
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Setting IsDirty here raises "IsDirty", not "IsMapped", so this does not recurse.
            if (propertyName == "IsMapped")
                IsDirty = !(_isMappedOriginal == IsMapped);
        }

        #region System Data Error

        public string Error
        {
            get
            {
                // A row with no VistA division code is the only case reported as an error.
                if (DivisionCode != null)
                    return null;

                return "This division is not defined in VistA";
            }
        }

        public bool HasErrorOrWarning { get { return Error != null; } }

        #endregion

        public bool IsDirty
        {
            get { return _isDirty; }
            set { SetProperty(ref _isDirty, value); }
        }

        public void Reset()
        {
            IsMapped = _isMappedOriginal;
        }

        public Guid NewGuid { get; set; }

        /// <summary>
        /// A no-op when nothing changed. When the original was unmapped, a dirty row is now mapped
        /// and takes NewGuid, so NewGuid must be assigned beforehand. When the original was mapped,
        /// the row is now unmapped and its id is cleared.
        /// </summary>
        public void Accept()
        {
            if (!IsDirty)
                return;

            if (!_isMappedOriginal)
                DivisionId = NewGuid;
            else
                DivisionId = null;

            _isMappedOriginal = IsMapped;
            IsDirty = false;
        }
    }
}
