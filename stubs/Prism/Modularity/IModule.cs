// Stand-in for Prism 6 (not served here): IModule and ModuleAttribute.
using System;

namespace Prism.Modularity
{
    /// <summary>
    /// A module: resolved from the container and initialized once at startup.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Registers the module's types and views.
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// Names a module class; an on-demand module is not initialized at startup.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        /// <summary>
        /// The module's name; the class name when not set.
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Whether the module is left out of startup initialization.
        /// </summary>
        public bool OnDemand { get; set; }
    }
}
