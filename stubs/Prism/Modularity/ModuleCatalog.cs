// Stand-in for Prism 6 (not served here): IModuleCatalog and ModuleCatalog, the ordered list of module types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Modularity
{
    /// <summary>
    /// The modules the bootstrapper initializes, in order.
    /// </summary>
    public interface IModuleCatalog
    {
        /// <summary>
        /// The module types, in the order they were added.
        /// </summary>
        IEnumerable<Type> ModuleTypes { get; }

        /// <summary>
        /// Appends a module type.
        /// </summary>
        void AddModule(Type moduleType);
    }

    /// <summary>
    /// An ordered list of module types with distinct module names
    /// (<see cref="ModuleAttribute.ModuleName"/>, or the class name).
    /// </summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _moduleTypes = new List<Type>();

        /// <inheritdoc />
        public IEnumerable<Type> ModuleTypes => _moduleTypes.ToArray();

        /// <summary>
        /// Appends a module type; refuses a type that is not an <see cref="IModule"/> and a second module of the same name.
        /// </summary>
        public void AddModule(Type moduleType)
        {
            if (moduleType == null)
            {
                throw new ArgumentNullException(nameof(moduleType));
            }

            if (!typeof(IModule).IsAssignableFrom(moduleType))
            {
                throw new ArgumentException($"{moduleType.FullName} does not implement IModule.", nameof(moduleType));
            }

            var name = GetModuleName(moduleType);
            // A second module with the same name throws here, as soon as it is added. Prism's
            // catalog accepts it and throws DuplicateModuleException only when the catalog is
            // validated.
            if (_moduleTypes.Any(existing => GetModuleName(existing) == name))
            {
                throw new InvalidOperationException($"A module named '{name}' is already in the catalog.");
            }

            _moduleTypes.Add(moduleType);
        }

        /// <summary>
        /// The module's <see cref="ModuleAttribute.ModuleName"/>, or its class name.
        /// </summary>
        internal static string GetModuleName(Type moduleType)
        {
            return moduleType.GetCustomAttribute<ModuleAttribute>()?.ModuleName ?? moduleType.Name;
        }
    }
}
