/*
 * Typed option keys name a value and give its default. OptionsStorage holds values by option name
 * and falls back to that default on read. Apply merges one storage into another, either
 * overwriting or only filling gaps. CommonOptions declares the standard keys in nested classes by
 * module, model and operation.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair.Single.Mapping;
using Quest.Schema.Common.Interfaces.Sources;
using Quest.Shared;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.Common.Interfaces.Options
{
    /// <summary>
    /// Storage is keyed only by Name. Two OptionInfo objects with the same name but different T
    /// share one slot, and Get then casts whatever is stored there.
    /// </summary>
    public sealed class OptionInfo<T>
    {
        readonly string m_name;

        readonly T m_defaultValue;

        /// <summary>
        /// Without a default, the default of T applies: false for bool and null for reference types
        /// such as string.
        /// </summary>
        public OptionInfo(string name, T defaultValue = default(T))
        {
            m_name = name;
            m_defaultValue = defaultValue;
        }

        public string Name
        {
            get { return m_name; }
        }

        public T DefaultValue
        {
            get { return m_defaultValue; }
        }
    }

    /// <summary>
    /// Has no members. Instances are told apart only by reference.
    /// </summary>
    public sealed class OptionGroup
    {
    }

    /// <summary>
    /// Picks how Apply treats keys that are already present: Copy overwrites them, and any other
    /// value keeps them.
    /// </summary>
    public enum ApplyConfig
    {
        Copy,
        OnlyReadOnly
    }

    public sealed class OptionsStorage
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        /// <summary>
        /// The parameters are not stored. Every storage starts empty, so Get returns each option's
        /// default until Set or Apply puts in a value.
        /// </summary>
        public OptionsStorage(ProviderPlatforms platform, bool readOnly, params OptionGroup[] groups)
        {
        }

        public T Get<T>(OptionInfo<T> option)
        {
            object value;
            // With nothing set, Get(SourcesLoader.NeedMerge) returns false, the bool default. A
            // stored value of another type makes the cast throw.
            return m_values.TryGetValue(option.Name, out value) ? (T)value : option.DefaultValue;
        }

        public void Set<T>(OptionInfo<T> option, T value)
        {
            // Overwrites any earlier value stored under the same name.
            m_values[option.Name] = value;
        }

        /// <summary>
        /// A null other changes nothing. With this = {a: 1} and other = {a: 2, b: 3}, Copy gives
        /// {a: 2, b: 3} and OnlyReadOnly gives {a: 1, b: 3}. Values are assigned as they are, so
        /// reference-type values end up shared by both storages.
        /// </summary>
        public void Apply(OptionsStorage other, ApplyConfig config)
        {
            if (ReferenceEquals(other, null))
            {
                return;
            }
            foreach (var pair in other.m_values)
            {
                if (config == ApplyConfig.Copy || !m_values.ContainsKey(pair.Key))
                {
                    m_values[pair.Key] = pair.Value;
                }
            }
        }
    }

    public static class OptionGroups
    {
        public static class CommonOperations
        {
            /// <summary>
            /// A single shared instance, compared by reference.
            /// </summary>
            public static readonly OptionGroup RunScript = new OptionGroup();
        }
    }

    public static class CommonOptions
    {
        public static class Module
        {
            public static class DirectSet
            {
                /// <summary>
                /// These names equal the matching OnionInfos names. Values pushed by
                /// OnionContainer.DirectSet with these options are therefore found by
                /// GetHigherValue using OnionInfos.Sources, MappingTable and SelectedObjects.
                /// </summary>
                public static readonly OptionInfo<SourceInfoCollection> Sources = new OptionInfo<SourceInfoCollection>("Sources");
                public static readonly OptionInfo<MappingTable<string>> MappingTable = new OptionInfo<MappingTable<string>>("MappingTable");
                public static readonly OptionInfo<SelectedObjectCollection> SelectedObjects = new OptionInfo<SelectedObjectCollection>("SelectedObjects");
            }

            public static class SourcesLoader
            {
                /// <summary>
                /// Names carry their group as a prefix, which keeps equal field names apart in one
                /// storage: Depends.CalculateDependsForAllAtOnce and
                /// PairModelDepends.CalculateDependsForAllAtOnce are separate keys.
                /// </summary>
                public static readonly OptionInfo<MultiThreadingOptions> ThreadingOptions = new OptionInfo<MultiThreadingOptions>("SourcesLoader.ThreadingOptions");
                public static readonly OptionInfo<bool> NeedMerge = new OptionInfo<bool>("SourcesLoader.NeedMerge");
            }

            public static class Depends
            {
                public static readonly OptionInfo<bool> CalculateDependsForAllAtOnce = new OptionInfo<bool>("Depends.CalculateDependsForAllAtOnce");
                /// <summary>
                /// An option whose value is itself a whole storage, so a group of options can be
                /// nested inside another storage.
                /// </summary>
                public static readonly OptionInfo<OptionsStorage> Options = new OptionInfo<OptionsStorage>("Depends.Options");
            }

            public static class PairModelDepends
            {
                public static readonly OptionInfo<bool> CalculateDependsForAllAtOnce = new OptionInfo<bool>("PairModelDepends.CalculateDependsForAllAtOnce");
            }
        }

        public static class Model
        {
            public static class Sync
            {
                public static readonly OptionInfo<string> GenerationFilePath = new OptionInfo<string>("Sync.GenerationFilePath");
            }
        }

        public static class CommonOperations
        {
            public static class RunScript
            {
                /// <summary>
                /// Both flags default to false when never set.
                /// </summary>
                public static readonly OptionInfo<bool> UseTransaction = new OptionInfo<bool>("RunScript.UseTransaction");
                public static readonly OptionInfo<bool> IgnoreInvalidObjects = new OptionInfo<bool>("RunScript.IgnoreInvalidObjects");
            }
        }
    }
}
