namespace VBECS.Module.ConfigureUsers.Resources
{
    using System.Diagnostics.CodeAnalysis;
    using System.Resources;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public class Messages
    {
        private static ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                // Created on first use and then reused for every lookup.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("VBECS.Module.ConfigureUsers.Resources.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                // While this is null, lookups use the current thread's CurrentUICulture.
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The role of {0} in {1} has been changed to {2}..
        /// </summary>
        public static string UserRoleSuccessfullyChanged
        {
            get
            {
                // Three placeholders: user name, division name, role name.
                return ResourceManager.GetString("UserRoleSuccessfullyChanged", resourceCulture);
            }
        }
    }
}
