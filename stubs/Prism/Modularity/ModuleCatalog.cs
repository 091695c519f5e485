// Stand-in for Prism 6's modularity (Prism is not served here): a catalog of module types that the
// bootstrapper resolves and initializes in the order they were added.
using System;
using System.Collections.Generic;

namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> modules = new List<Type>();

        public IEnumerable<Type> Modules { get { return modules; } }

        public ModuleCatalog AddModule(Type moduleType)
        {
            if (!typeof(IModule).IsAssignableFrom(moduleType))
                throw new ArgumentException(moduleType + " is not an IModule.", nameof(moduleType));
            modules.Add(moduleType);
            return this;
        }
    }
}
