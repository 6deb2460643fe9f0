/*
 * Turns a division's user DTOs into display pairs: a caption with the VistA name and role, and a
 * description with the DUZ and the VBECS user name. The list is read-only, never busy and never
 * dirty.
 */
using System.Collections.Generic;
using System.Linq;
using VBECS.ClientDomain.Interfaces;
using VBECS.Common2.Dto.Divisions;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{   
    public class DivisionUserViewModel
    {
        public DivisionUserViewModel(string caption, string description)
        {
            Caption = caption;
            Description = description;
        }

        public string Caption { get; }
        public string Description { get; }
    }

    public class DivisionUsersViewModel : IUpdateControlViewModel
    {
        public DivisionUsersViewModel(IList<DivisionUser> users)
        {
            // A null input leaves an empty list, so Users is never null.
            Users = new List<DivisionUserViewModel>();
            if (users != null)
            {
                // Commas in the VistA name become spaces; for example "A,B" with role "R" gives
                // the caption "A B (R)". A null VistA name formats as empty text.
                Users = users.Select(u => new DivisionUserViewModel(
                        string.Format("{0} ({1})", u.VistAUserName?.Replace(',', ' '), u.UserRoleName),
                        string.Format("DUZ: {0}, VBECS User Name: {1}", u.Duz, u.UserName))).ToList();
            }
        }

        public IList<DivisionUserViewModel> Users { get; }

        /// <summary>
        /// Null when there are users, so the placeholder text appears only for an empty list.
        /// </summary>
        public string Description => Users.Count != 0 ? null : "No users are assigned";

        public bool IsBusy => false;

        public bool IsDirty => false;

        public bool IsExclusive => false;

        public void Reset()
        {

        }
    }
}
