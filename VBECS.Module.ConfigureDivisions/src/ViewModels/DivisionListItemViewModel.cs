/*
 * Represents one row of the division lists, built in one of three shapes depending on which
 * constructor runs: a VistA division with no VBECS record, a division whose orders are mapped to
 * another VBECS division, or a division defined in VBECS. State is recomputed on every read from
 * _vistaDivisionName, MappedTo and VbecsId. For mapped rows, it looks the target up by VbecsId in
 * the presenter's list and checks that target's own State. Description turns State into text.
 * Setters notify State and Description so bindings re-read them.
 */
using System;
using System.Linq;
using VBECS.Contract.Interfaces;
using VBECS.Module.ConfigureDivisions.Presenters;
using renrelio.vbecs.UI.Resources.Resources;
using Prism.Mvvm;
using VBECS.Module.ConfigureDivisions;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class DivisionListItemViewModel : BindableBase, IDivision
    {
        /// <summary>
        /// May be null. State and Description then skip the target lookups.
        /// </summary>
        readonly DivisionsPresenter _divisionsPresenter;
        /// <summary>
        /// The name exactly as supplied by VistA, kept apart from DivisionName, which may be filled
        /// from the offline name. A null here alone makes State Invalid.
        /// </summary>
        readonly string _vistaDivisionName;

        /// <summary>
        /// Create a list item for something that has no division in VBECS.
        /// </summary>
        /// <param name="divisionCode"></param>
        /// <param name="divisionName"></param>
        /// <param name="divisionsPresenter"></param>
        /// <exception cref="System.ArgumentException"></exception>
        public DivisionListItemViewModel(string divisionCode, string divisionName, DivisionsPresenter divisionsPresenter)
        {
            // Both values are required, and IsNullOrEmpty rejects "" too. No VbecsId or MappedTo
            // is set, so a row built here starts as TransfusionOnly.
            if (String.IsNullOrEmpty(divisionCode))
                throw new ArgumentException("VistA division code is required for undefined division list item", nameof(divisionCode));
            if (String.IsNullOrEmpty(divisionName))
                throw new ArgumentException("VistA division name is required for undefined division list item", nameof(divisionName));

            this._divisionsPresenter = divisionsPresenter;
            // A fresh Guid per construction, so two rows for the same division code still get
            // distinct Ids.
            Id = Guid.NewGuid();
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            this._vistaDivisionName = divisionName;
            DisplayName = $"{DivisionName} ({DivisionCode})";
        }

        /// <summary>
        /// Create a list item for something that has mapped orders.
        /// </summary>
        /// <param name="divisionCode"></param>
        /// <param name="divisionName"></param>
        /// <param name="vbecsId"></param>
        /// <param name="mappedTo"></param>
        /// <param name="divisionsPresenter"></param>
        /// <exception cref="System.ArgumentException"></exception>
        public DivisionListItemViewModel(string divisionCode, string divisionName, Guid vbecsId, Guid mappedTo, DivisionsPresenter divisionsPresenter)
        {
            // Only the code is checked here. A null name is accepted, giving a null
            // _vistaDivisionName and therefore an Invalid State.
            if (String.IsNullOrEmpty(divisionCode))
                throw new ArgumentException("VistA division code is required for mapped division list item", nameof(divisionCode));

            this._divisionsPresenter = divisionsPresenter;
            Id = Guid.NewGuid();
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            this._vistaDivisionName = divisionName;
            MappedTo = mappedTo;
            // With name "North" and code "500" this gives "North (500)". With a null name it gives
            // just "500".
            DisplayName = DivisionName != null ? $"{DivisionName} ({DivisionCode})" : DivisionCode;
            VbecsId = vbecsId;
        }

        /// <summary>
        /// Create a list item for something that has a division defined in VBECS.
        /// </summary>
        /// <param name="divisionCode"></param>
        /// <param name="divisionName"></param>
        /// <param name="vbecsId"></param>
        /// <param name="nationalFacilityName"></param>
        /// <param name="isFullService"></param>
        /// <param name="offlineVistADivisionName"></param>
        /// <param name="divisionsPresenter"></param>
        /// <exception cref="System.ArgumentException"></exception>
        public DivisionListItemViewModel(string divisionCode, string divisionName, Guid vbecsId, string nationalFacilityName, bool isFullService, string offlineVistADivisionName, DivisionsPresenter divisionsPresenter)
        {
            // divisionName may be null here. DivisionName then shows the offline name, but
            // _vistaDivisionName stays null, so the row reads Invalid.
            if (String.IsNullOrEmpty(divisionCode))
                throw new ArgumentException("VistA division code is required for defined division list item", nameof(divisionCode));
            if (String.IsNullOrEmpty(nationalFacilityName))
                throw new ArgumentException("National facility name is required for defined division list item", nameof(nationalFacilityName));

            this._divisionsPresenter = divisionsPresenter;
            Id = Guid.NewGuid();
            DivisionCode = divisionCode;
            DivisionName = divisionName ?? offlineVistADivisionName;
            this._vistaDivisionName = divisionName;
            DisplayName = $"{DivisionName} ({DivisionCode})";
            NationalFacilityName = nationalFacilityName;
            VbecsId = vbecsId;
            IsFullService = isFullService;
            // Case is ignored. For example, "MAIN" against an offline "Main" gives false, while
            // "Main" against "Old" gives true. A null divisionName makes DivisionName equal the
            // offline name, so this is false.
            IsOutOfSyncWithVistA = !String.Equals(offlineVistADivisionName, DivisionName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Identifies the record within the lists of defined, mapped, and undefined division lists.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Set only in the constructors, so it does not follow later changes to DivisionName or
        /// DivisionCode.
        /// </summary>
        public string DisplayName { get; protected set; }

        /// <summary>
        /// This was a previously defined division that no longer exists in our dependent system.
        /// </summary>
        public void Undefine()
        {
            // Clears the VBECS-side fields. The row then reads TransfusionOnly if it still has a
            // VistA name, otherwise Invalid.
            MappedTo = null;
            VbecsId = null;
            NationalFacilityName = null;
            IsFullService = null;
        }

        public string DivisionCode { get; protected set; }

        public string DivisionName { get; protected set; }

        /// <summary>
        /// Getter-only and assigned only by the defined-division constructor, so it stays null for
        /// the other two shapes.
        /// </summary>
        public bool? IsOutOfSyncWithVistA { get; }

        public DivisionStateEnum State
        {
            get
            {
                // The check order sets precedence: a missing VistA name wins over a mapping, and a
                // mapping wins over a VbecsId.
                if (_vistaDivisionName == null)
                    return DivisionStateEnum.Invalid;

                if (MappedTo != null)
                {
                    // Selected division state
                    if (_divisionsPresenter != null)
                    {
                        // if the selected division does not exist, or is undefined, then we should show
                        // this as having an error (orange).
                        if (_divisionsPresenter.GetDivisions().All(x => x.VbecsId != MappedTo))
                            return DivisionStateEnum.Invalid;

                        // The All check above guarantees at least one match. Single still throws
                        // if two divisions share the VbecsId. The target's State is evaluated in
                        // turn.
                        if (_divisionsPresenter.GetDivisions().Single(x => x.VbecsId == MappedTo).State == DivisionStateEnum.Invalid)
                            return DivisionStateEnum.Invalid;
                    }

                    // otherwise, good state!
                    return DivisionStateEnum.Mapped;
                }

                // The mapped constructor also sets VbecsId, but the MappedTo branch has already
                // returned for those rows.
                if (VbecsId.HasValue)
                    return DivisionStateEnum.Defined;

                return DivisionStateEnum.TransfusionOnly;
            }
        }

        // do not clip sentences, messages should look complete.
        public string Description
        {
            get
            {
                // For example, IsFullService true with facility "F" yields "Full Service,
                // Facility: F".
                if (State == DivisionStateEnum.Defined)
                {
                    if (IsFullService.HasValue)
                        return $"{(IsFullService.Value ? "Full Service" : "Transfusion Only")}, Facility: {NationalFacilityName}";
                }

                if (State == DivisionStateEnum.Mapped)
                {
                    if (_divisionsPresenter?.GetDivisions() != null)
                        return $"Orders are mapped to {_divisionsPresenter.GetDivisions().Single(x => x.VbecsId == MappedTo).DisplayName}";
                }

                // TransfusionOnly
                if (State == DivisionStateEnum.TransfusionOnly)
                    return null;

                // These branches repeat State's Invalid checks in the same order so the message
                // names the cause.
                if (MappedTo.HasValue)
                {
                    if (_vistaDivisionName == null)
                        return $"Previously Mapped division does not exist in VistA.{Environment.NewLine}{Messages.ClickOnInvalidRecordActionText}";
                    // Defined
                    if (_divisionsPresenter != null)
                    {
                        if (_divisionsPresenter.GetDivisions().All(x => x.VbecsId != MappedTo))
                            return $"Orders are mapped to division that does not exist in VBECS{Environment.NewLine}{Messages.ClickOnInvalidRecordActionText}";
                        if (_divisionsPresenter.GetDivisions().Single(x => x.VbecsId == MappedTo).State == DivisionStateEnum.Invalid)
                            return $"Orders are mapped to division that does not exist in VistA {_divisionsPresenter?.GetDivisions().Single(x => x.VbecsId == MappedTo).DisplayName}{Environment.NewLine}{Messages.ClickOnInvalidRecordActionText}";
                    }
                }


                // Reached for Invalid rows without a mapping, i.e. rows that have a VBECS id but
                // no VistA name.
                return $"Previously Defined division does not exist in VistA.{Environment.NewLine}{Messages.ClickOnInvalidRecordActionText}";
            }
        }

        string _nationalFacilityName;
        public string NationalFacilityName
        {
            get
            {
                return this._nationalFacilityName;
            }
            set
            {
                // Prism's SetProperty raises only when the value changes, but State and
                // Description are raised on every assignment.
                SetProperty(ref this._nationalFacilityName, value);
                RaisePropertyChanged("State");
                RaisePropertyChanged("Description");
            }
        }
        bool? _isFullService;
        public bool? IsFullService
        {
            get
            {
                return _isFullService;
            }
            set
            {
                SetProperty(ref this._isFullService, value);
                RaisePropertyChanged("State");
                RaisePropertyChanged("Description");
            }
        }

        Guid? _vbecsId;
        public Guid? VbecsId
        {
            get
            {
                return _vbecsId;
            }
            set
            {
                SetProperty(ref this._vbecsId, value);
                RaisePropertyChanged("State");
                RaisePropertyChanged("Description");
            }
        }
        Guid? _mappedTo;
        public Guid? MappedTo
        {
            get
            {
                return _mappedTo;
            }
            set
            {
                // Changing MappedTo can move State between Mapped, Invalid and the non-mapped
                // states, hence the two extra notifications.
                SetProperty(ref this._mappedTo, value);
                RaisePropertyChanged("State");
                RaisePropertyChanged("Description");
            }
        }
    }
}
