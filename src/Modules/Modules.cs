/*
 * Names modules and maps each name to a factory, so GetModule builds a new Module instance on
 * every call.
 */
using System;
using System.Collections.Generic;
using Quest.Schema.Common.OnionMechanism.Modules;

namespace Quest.Schema.Common.Modules
{
    public sealed class ModuleInfo
    {
        readonly string m_name;

        public ModuleInfo(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }
    }

    public sealed class ModuleService
    {
        /// <summary>
        /// ModuleInfo does not override Equals, so lookups go by reference. A new ModuleInfo with
        /// the same name will not find an entry, and the shared ModuleInfos instances have to be
        /// used.
        /// </summary>
        readonly Dictionary<ModuleInfo, Func<Module>> m_factories = new Dictionary<ModuleInfo, Func<Module>>();

        public void Register(ModuleInfo info, Func<Module> factory)
        {
            // Registering the same info again replaces its factory.
            m_factories[info] = factory;
        }

        public Module GetModule(ModuleInfo info)
        {
            // An unregistered info throws KeyNotFoundException.
            return m_factories[info]();
        }
    }
}
