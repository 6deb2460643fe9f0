/*
 * Registers the Configure Users view with the container under its view name and adds a navigation
 * bar button whose URI points at that same name.
 */
using System;
using Prism.Logging;
using Prism.Modularity;
using Unity;
using VBECS.Contract;
using VBECS.Contract.Interfaces;
using VBECS.Contract.ViewNames;

namespace VBECS.Module.ConfigureUsers
{
    [Module(ModuleName = ModuleNames.ConfigureUsersModuleName, OnDemand = false)]
    public class ConfigureUsersModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly ILoggerFacade _logger;

        public ConfigureUsersModule(IUnityContainer container, ILoggerFacade logger)
        {
            _logger = logger;
            _container = container;
        }

        public void Initialize()
        {
            _logger.Log(string.Format("Initialize: {0} Module", ModuleNames.ConfigureUsersModuleName), category: Category.Debug, priority: Priority.Low);

            // Registered as object under the view name, the key Prism's region navigation resolves
            // views by; the button's URI must use the same name or navigation finds no view.
            _container.RegisterType<object, Views.ConfigureUsersView>(ConfigureUsersViewNames.ConfigureUsersView);
            _container.Resolve<INavigationBarPresenter>().AddButton("Edit Users", "Edit the VBECS users' roles in the divisions", "EditUsersButtonImage",
                new[] { new Uri(ConfigureUsersViewNames.ConfigureUsersView, UriKind.RelativeOrAbsolute) }, false, true, true, 2);
        }
    }
}
