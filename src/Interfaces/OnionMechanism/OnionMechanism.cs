/*
 * Stacks layers of named values so that later layers override earlier ones. Module.Run pushes a
 * layer and fills it, GetHigherValue searches from the top down, DirectSet pushes a one-value
 * layer, and RemoveModule pops a module's layer together with everything stacked above it.
 * OnionInfo names the slots, and OnionInfos lists the standard ones.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Modules;
using Quest.Schema.Common.OnionMechanism;
using Quest.Schema.Common.OnionMechanism.Layers;
using Quest.Shared;

namespace Quest.Schema.Common.Interfaces.OnionMechanism
{
    /// <summary>
    /// Only the name matters: layers key values by Name, so two OnionInfo instances with the same
    /// name reach the same slot.
    /// </summary>
    public sealed class OnionInfo
    {
        readonly string m_name;

        public OnionInfo(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }
    }

    public static class OnionInfos
    {
        public static readonly OnionInfo Sources = new OnionInfo("Sources");
        public static readonly OnionInfo Models = new OnionInfo("Models");
        public static readonly OnionInfo PairModel = new OnionInfo("PairModel");
        public static readonly OnionInfo MultiPairModel = new OnionInfo("MultiPairModel");
        public static readonly OnionInfo MappingTable = new OnionInfo("MappingTable");
        public static readonly OnionInfo SelectedObjects = new OnionInfo("SelectedObjects");
        public static readonly OnionInfo ObjectMessages = new OnionInfo("ObjectMessages");
        public static readonly OnionInfo Actions = new OnionInfo("Actions");
        public static readonly OnionInfo ActionMessages = new OnionInfo("ActionMessages");
        public static readonly OnionInfo ScriptContainer = new OnionInfo("ScriptContainer");
    }

    public sealed class OnionContainer
    {
        /// <summary>
        /// Kept in push order: index 0 is the oldest layer and the last index is the top.
        /// </summary>
        readonly List<Layer> m_layers = new List<Layer>();

        public void Add(Layer layer)
        {
            m_layers.Add(layer);
        }

        public T GetHigherValue<T>(OnionInfo info)
        {
            // Searches from the top. With layers [Sources: X] then [Sources: Y], asking for
            // Sources returns Y. A name no layer holds gives default(T), which is null for
            // reference types. A value stored with another type makes the cast throw
            // InvalidCastException.
            for (int i = m_layers.Count - 1; i >= 0; --i)
            {
                object value;
                if (m_layers[i].TryGetValue(info.Name, out value))
                {
                    return (T)value;
                }
            }
            return default(T);
        }

        public void DirectSet<T>(ProviderPlatforms platform, OptionInfo<T> option, T value)
        {
            // The platform is unused. The value gets its own layer on top, tagged DirectSet, so it
            // overrides earlier values of the same name. Setting
            // CommonOptions.Module.DirectSet.Sources stores under "Sources", which is what
            // OnionInfos.Sources reads.
            var layer = new Layer(ModuleInfos.DirectSet);
            layer.Set(new OnionInfo(option.Name), value);
            Add(layer);
        }

        // Removes the highest layer of the module and every layer above it.
        public void RemoveModule(ModuleInfo info)
        {
            // Modules are matched by reference. With layers [A, B, A, C], removing A finds index 2
            // and leaves [A, B]. A module with no layer changes nothing.
            int index = m_layers.FindLastIndex(layer => ReferenceEquals(layer.Module, info));
            if (index >= 0)
            {
                m_layers.RemoveRange(index, m_layers.Count - index);
            }
        }
    }
}
