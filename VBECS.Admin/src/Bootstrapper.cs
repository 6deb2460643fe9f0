using System;
using System.Windows;
using Prism.Events;
using Prism.Unity;
using Unity;
using Unity.Lifetime;
using VBECS.ClientDomain;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Domain.Services;
using VBECS.LegacyRepository.Session;
using VBECS.Module.ConfigureDivisions;
using VBECS.Module.ConfigureUsers;
using VBECS.Module.Connect;
using VBECS.Module.VistALinkConnect;
using VBECS.VistALinkRepository.Session;

namespace VBECS.Admin
{
    /// <summary>
    /// Starts the client: the services of this process (the in-process dispatcher on VistA and the VBECS database), the
    /// user context and presenters, the shell, the VBECS sign-on of the Windows user, then the modules in the order they
    /// need each other (Connect registers the navigation bar the others add to)
    /// </summary>
    public class Bootstrapper : UnityBootstrapper
    {
        private bool _isSignedOn;

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            Container.RegisterInstance<ICommandDispatcher>(new InProcCommandDispatcher(new TransManagerFactoryVistALink(), new TransManagerFactoryLegacy()));
            Container.RegisterType<UserContext>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IUserContext, UserContext>();
            Container.RegisterType(typeof(IServiceAdapter<>), typeof(ClientServiceAdapter<>));
            Container.RegisterType<WindowClosingCompositeCommand>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IAppSettingsPresenter, AppSettingsPresenter>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ToastMessagePresenter>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IToastMessagePresenter, ToastMessagePresenter>();
        }

        protected override void ConfigureModuleCatalog()
        {
            ModuleCatalog.AddModule(typeof(ConnectModule));
            ModuleCatalog.AddModule(typeof(ConfigureDivisionsModule));
            ModuleCatalog.AddModule(typeof(ConfigureUsersModule));
            ModuleCatalog.AddModule(typeof(VistALinkConnectModule));
        }

        protected override DependencyObject CreateShell()
        {
            return Container.Resolve<Shell>();
        }

        protected override void InitializeShell()
        {
            Application.Current.MainWindow = (Window)Shell;
            _isSignedOn = sign_on();
            if (_isSignedOn)
            {
                Application.Current.MainWindow.Show();
            }
        }

        /// <summary>
        /// Starts the modules once the user is signed on to VBECS
        /// </summary>
        protected override void InitializeModules()
        {
            if (_isSignedOn)
            {
                base.InitializeModules();
            }
        }

        /// <summary>
        /// Signs the Windows user on to VBECS: a member of the directory's VBECS groups, with the environment for the
        /// user context; the client closes when the directory refuses the user
        /// </summary>
        /// <returns>Whether the user is signed on</returns>
        private bool sign_on()
        {
            var userContext = Container.Resolve<UserContext>();
            var response = Container.Resolve<IServiceAdapter<IVbecsAuthenticationService>>()
                .Execute(s => s.Authenticate(new UserAuthenticationRequestDto(true, userContext.LogonUserName)), true);
            if (response.Response.HasException)
            {
                MessageBox.Show(response.Response.BusinessException.Message, "VBECS Administrator", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                return false;
            }
            userContext.VbecsEnvironment = response.Result.VbecsEnvironment;
            Container.Resolve<IEventAggregator>().GetEvent<VbecsLoginEvent>().Publish(
                new VbecsLoginEventPayload(response.Result.Principal, response.Result.VbecsEnvironment.IsProduction));
            return true;
        }
    }
}
