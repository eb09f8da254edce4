/*
 * One layer of the onion stack: a name-to-value dictionary tagged with the module that created it.
 * OnionContainer.RemoveModule matches that tag by reference.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Modules;

namespace Quest.Schema.Common.OnionMechanism.Layers
{
    public sealed class Layer : Dictionary<string, object>
    {
        readonly ModuleInfo m_module;

        public Layer(ModuleInfo module)
        {
            m_module = module;
        }

        public ModuleInfo Module
        {
            get { return m_module; }
        }

        public void Set(OnionInfo info, object value)
        {
            // Writing a name that is already in this layer replaces its value. Other layers are
            // not touched.
            this[info.Name] = value;
        }
    }
}
