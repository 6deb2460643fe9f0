/*
 * View name constants for the users list and one user.
 */
namespace VBECS.Contract.ViewNames
{
    public static class ConfigureUsersViewNames
    {
        public const string ConfigureUsersView = "ConfigureUsersView";
        public const string UserView = "UserView";
    }
}
