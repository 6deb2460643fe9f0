/*
 * Drives the user-role editor. LoadAsync fetches VistA users, then the administration list and the
 * roles, then each listed user's full record one call at a time, and finally the Defined
 * divisions; a failed service response ends the load early and leaves the lists as they were.
 * ChangeRoleAsync sends one role change for the current selections and reloads. Each Selected
 * setter re-evaluates the command, so it is enabled only with a user, a division and a role
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Regions;
using VBECS.Common2.Dto.User;
using VBECS.Common2.ServiceContract;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models.ToastMessage;
using VBECS.Contract.ViewNames;
using VBECS.Module.ConfigureUsers.Resources;

namespace VBECS.Module.ConfigureUsers.ViewModels
{
    /// <summary>
    /// The VBECS users with their roles per division, read on navigation and on refresh; the administrator gives the
    /// selected user a role in a VBECS division. Failed calls show through the service adapter's toasts.
    /// </summary>
    public class ConfigureUsersViewModel : BindableBase, IRefresh, INavigationAware
    {
        private readonly IServiceAdapter<IUsersService> _usersService;
        private readonly IServiceAdapter<IVistALinkService> _vistALinkService;
        private readonly IDivisionsPresenter _divisionsPresenter;
        private readonly INavigationBarPresenter _navigationBarPresenter;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILoggerFacade _logger;

        /// <summary>
        /// The lists start empty rather than null, so bindings have something to show before the
        /// first load.
        /// </summary>
        private IList<UserEditDto> _users = new List<UserEditDto>();
        private IList<IDivision> _divisions = new List<IDivision>();
        private IList<UserRoleDto> _roles = new List<UserRoleDto>();
        private UserEditDto _selectedUser;
        private IDivision _selectedDivision;
        private UserRoleDto _selectedRole;
        private bool _isBusy;

        public DelegateCommand ChangeRoleCommand { get; }

        public ConfigureUsersViewModel(IServiceAdapter<IUsersService> usersService, IServiceAdapter<IVistALinkService> vistALinkService,
            IDivisionsPresenter divisionsPresenter, INavigationBarPresenter navigationBarPresenter, IEventAggregator eventAggregator, ILoggerFacade logger)
        {
            _usersService = usersService;
            _vistALinkService = vistALinkService;
            _divisionsPresenter = divisionsPresenter;
            _navigationBarPresenter = navigationBarPresenter;
            _eventAggregator = eventAggregator;
            _logger = logger;

            // The three null checks are the preconditions ChangeRoleAsync relies on, since it
            // dereferences the user, division and role without checking them.
            ChangeRoleCommand = new DelegateCommand(async () => await ChangeRoleAsync(), () => SelectedUser != null && SelectedDivision != null && SelectedRole != null);
        }

        public IList<UserEditDto> Users
        {
            get { return _users; }
            set { SetProperty(ref _users, value); }
        }

        public IList<IDivision> Divisions
        {
            get { return _divisions; }
            set { SetProperty(ref _divisions, value); }
        }

        public IList<UserRoleDto> Roles
        {
            get { return _roles; }
            set { SetProperty(ref _roles, value); }
        }

        public UserEditDto SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                SetProperty(ref _selectedUser, value);
                ChangeRoleCommand.RaiseCanExecuteChanged();
            }
        }

        public IDivision SelectedDivision
        {
            get { return _selectedDivision; }
            set
            {
                SetProperty(ref _selectedDivision, value);
                ChangeRoleCommand.RaiseCanExecuteChanged();
            }
        }

        public UserRoleDto SelectedRole
        {
            get { return _selectedRole; }
            set
            {
                SetProperty(ref _selectedRole, value);
                ChangeRoleCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// Reads the users for administration (merged with VistA's users), each with its roles, the VBECS divisions and the roles
        /// </summary>
        public async Task LoadAsync()
        {
            IsBusy = true;
            try
            {
                // VistA users come first because the administration list is requested with them;
                // returning on a failed response still runs finally, so IsBusy is cleared.
                var vistaUsers = await _vistALinkService.ExecuteAsync(s => s.GetUsers());
                if (vistaUsers.Response.HasException)
                    return;

                // Users and roles are two sequential calls, and both must succeed before anything
                // is assigned.
                var users = await _usersService.ExecuteAsync(s => s.GetUsersForAdministration(vistaUsers.Result.ToList(), null));
                var roles = await _usersService.ExecuteAsync(s => s.GetUsersRoles());
                if (users.Response.HasException || roles.Response.HasException)
                    return;

                var definedUsers = new List<UserEditDto>();
                // Only entries carrying UserAttributes are fetched in full, one awaited call each
                // by id, so 20 such users make 20 more calls before anything shows; a single
                // failure abandons the whole load.
                foreach (var user in users.Result.Where(x => x.UserAttributes != null))
                {
                    var definedUser = await _usersService.ExecuteAsync(s => s.GetUserForAdministration(user.UserAttributes.Id, null));
                    if (definedUser.Response.HasException)
                        return;
                    definedUsers.Add(definedUser.Result);
                }

                Divisions = (await _divisionsPresenter.GetDivisionsAsync()).Where(x => x.State == DivisionStateEnum.Defined).ToList();
                Roles = roles.Result.ToList();
                // The selected user's id is kept before Users is replaced so the same user is
                // selected again in the new list; if that user is gone or none was selected,
                // FirstOrDefault gives null and the command disables.
                var selectedUserId = SelectedUser?.Id;
                Users = definedUsers;
                SelectedUser = Users.FirstOrDefault(x => x.Id == selectedUserId);
            }
            catch (Exception ex)
            {
                // The divisions presenter has shown the failed call
                _logger.Log("ConfigureUsersViewModel->LoadAsync: " + ex.Message, Category.Exception, Priority.High);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Gives the selected user the selected role in the selected division, with the user's version as read, then reads the list again
        /// </summary>
        public async Task ChangeRoleAsync()
        {
            var user = SelectedUser;
            var division = SelectedDivision;
            var role = SelectedRole;
            // The user's current role in the chosen division is sent as the original role, or
            // UserRoleTypeEnum.None when the user has no entry for that division; SingleOrDefault
            // throws if there are two entries for one division.
            var originalRole = user.DivisionRoles.SingleOrDefault(x => x.DivisionId == division.VbecsId)?.RoleId ?? UserRoleTypeEnum.None;

            var response = await _usersService.ExecuteAsync(s => s.Handle(new ChangeUserDivisionalAccessCommand(user.Id, user.RowVersion,
                new List<UserDivisionRoleChange> { new UserDivisionRoleChange(role.Id, division.VbecsId, division.DivisionCode, originalRole) })));
            // Only a response without an exception shows the success toast; failures show through
            // the service adapter, and the list is reloaded either way.
            if (!response.Response.HasException)
            {
                _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(
                    new SuccessToastMessage(Guid.NewGuid(), "Command", string.Format(Messages.UserRoleSuccessfullyChanged, user.Name, division.DivisionName, role.Name), 5000, false), false));
            }

            // Reloading replaces Users with fresh records, so RowVersion and DivisionRoles match
            // the saved change before the next edit, and the selection is restored by id.
            await LoadAsync();
        }

        /// <summary>
        /// As an async void method, Refresh returns before the load finishes, so callers do not
        /// wait for it; LoadAsync runs its service calls inside its own try, so their failures are
        /// logged there.
        /// </summary>
        public async void Refresh()
        {
            await LoadAsync();
        }

        public bool CanRefresh()
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Marks this view's button as selected in the navigation bar, then reloads on every
            // visit.
            _navigationBarPresenter.SelectButton(ConfigureUsersViewNames.ConfigureUsersView);
            Refresh();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for every navigation to the view
            // instead of creating another.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) { }
    }
}
