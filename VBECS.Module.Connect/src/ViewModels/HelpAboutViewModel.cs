/*
 * Copies environment and build details from the user context into bindable string properties for
 * an about screen. All values are read once in the constructor and are not refreshed later. Each
 * setter raises change notification through SetProperty.
 */
using Prism.Mvvm;
using VBECS.Common2.ClientContext;

namespace VBECS.Module.Connect.ViewModels
{
    public class HelpAboutViewModel : BindableBase
    {
        private string _iamUrl;
        private string _usersActiveDirectoryGroupName;
        private string _version;
        private string _compiled;
        private string _osVersion;
        private string _clrVersion;
        private string _environment;
        private string _build;
        private string _revision;
        private string _fdaudi;
        private string _vbecsManufacturerAddress;

        /// <summary>
        /// Reads userContext.VbecsEnvironment for every value, so that object must be non-null when
        /// this view model is built.
        /// </summary>
        public HelpAboutViewModel( IUserContext userContext )
        {
            Compiled = userContext.VbecsEnvironment.CompileDate;
            OsVersion = userContext.VbecsEnvironment.OsVersion;
            ClrVersion = userContext.VbecsEnvironment.ClrVersion;
            Environment = userContext.VbecsEnvironment.RepositoryEnvironment;
            IamUrl = userContext.VbecsEnvironment.IamUrl;
            UsersActiveDirectoryGroupName = userContext.VbecsEnvironment.UsersActiveDirectoryGroupName;
            Version = userContext.VbecsEnvironment.RepositoryVbecsVersion?.Length > 2 ? userContext.VbecsEnvironment.RepositoryVbecsVersion.Substring(0, userContext.VbecsEnvironment.RepositoryVbecsVersion.Length - 2) : userContext.VbecsEnvironment.RepositoryVbecsVersion;
            Build = userContext.VbecsEnvironment.BuildNumber;
            Revision = userContext.VbecsEnvironment.RepositoryRevision;
            FdaUdi = userContext.VbecsEnvironment.FdaUdi;
            // A fixed literal, unlike the other properties, which come from the environment.
            VbecsManufacturerAddress = "100 Example Road Bldg 1, Springfield, ST 00000";
        }

        public string IamUrl
        {
            get => _iamUrl;
            set => SetProperty( ref _iamUrl, value );
        }

        public string UsersActiveDirectoryGroupName
        {
            get { return _usersActiveDirectoryGroupName; }
            set { SetProperty( ref _usersActiveDirectoryGroupName, value ); }
        }

        public string Version
        {
            get => _version;
            set => SetProperty( ref _version, value );
        }

        public string Compiled
        {
            get => _compiled;
            set => SetProperty( ref _compiled, value );
        }

        public string OsVersion
        {
            get => _osVersion;
            set => SetProperty( ref _osVersion, value );
        }

        public string ClrVersion
        {
            get => _clrVersion;
            set => SetProperty( ref _clrVersion, value );
        }

        public string Environment
        {
            get => _environment;
            set => SetProperty( ref _environment, value );
        }

        public string Build
        {
            get => _build;
            set => SetProperty( ref _build, value );
        }

        public string Revision
        {
            get => _revision;
            set => SetProperty( ref _revision, value );
        }

        public string FdaUdi
        {
            get => _fdaudi;
            set => SetProperty( ref _fdaudi, value );
        }

        public string VbecsManufacturerAddress
        {
            get => _vbecsManufacturerAddress;
            set => SetProperty( ref _vbecsManufacturerAddress, value );
        }
    }
}
