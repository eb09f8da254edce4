/*
 * Defines the argument objects that facade operations take. Most derive from OptionsArguments,
 * which gives each instance its own OptionsStorage for a platform. SelectionArguments adds a
 * settable object selection, and SourcesArguments a source collection. Several sealed subclasses
 * add no members and exist as distinct types that CommonOperations names as the argument type of
 * each operation. Mapping and deploy arguments derive from Arguments directly and carry fixed
 * values instead of options.
 */
using Quest.Schema.Common.Facade.Interfaces.Operations.Base;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair.Single.Mapping;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Scripting;
using Quest.Schema.Common.Interfaces.Sources;
using Quest.Shared;

namespace Quest.Schema.Common.Facade.Interfaces.Operations
{
    public abstract class OptionsArguments : Arguments
    {
        /// <summary>
        /// Created per instance, so changing one operation's options leaves the options of other
        /// argument objects untouched.
        /// </summary>
        readonly OptionsStorage m_options;

        protected OptionsArguments(ProviderPlatforms platform)
        {
            m_options = new OptionsStorage(platform, false);
        }

        public OptionsStorage Options
        {
            get { return m_options; }
        }
    }

    public abstract class SelectionArguments : OptionsArguments
    {
        /// <summary>
        /// Null by default; Operation_MakeMultiSyncScript applies the selection to its context only
        /// when it is non-null.
        /// </summary>
        SelectedObjectCollection m_selectedObjects;

        protected SelectionArguments(ProviderPlatforms platform)
            : base(platform)
        {
        }

        public SelectedObjectCollection SelectedObjects
        {
            get { return m_selectedObjects; }
            set { m_selectedObjects = value; }
        }
    }

    /// <summary>
    /// Not sealed, so that MultiCompareArguments can reuse the collection; the LoadSources entry
    /// takes this base type directly.
    /// </summary>
    public class SourcesArguments : OptionsArguments
    {
        readonly SourceInfoCollection m_collection;

        public SourcesArguments(ProviderPlatforms platform, SourceInfoCollection collection)
            : base(platform)
        {
            m_collection = collection;
        }

        public SourceInfoCollection Collection
        {
            get { return m_collection; }
        }
    }

    /// <summary>
    /// Adds nothing; a separate type lets MultiCompare declare its own argument type.
    /// </summary>
    public sealed class MultiCompareArguments : SourcesArguments
    {
        public MultiCompareArguments(ProviderPlatforms platform, SourceInfoCollection collection)
            : base(platform, collection)
        {
        }
    }

    /// <summary>
    /// Like the other empty subclasses below, it has only Options; the type itself is what ties
    /// these arguments to their operation in CommonOperations.
    /// </summary>
    public sealed class ParseScriptArguments : OptionsArguments
    {
        public ParseScriptArguments(ProviderPlatforms platform)
            : base(platform)
        {
        }
    }

    public sealed class CompareArguments : OptionsArguments
    {
        public CompareArguments(ProviderPlatforms platform)
            : base(platform)
        {
        }
    }

    public sealed class NormalizationArguments : OptionsArguments
    {
        public NormalizationArguments(ProviderPlatforms platform)
            : base(platform)
        {
        }
    }

    public sealed class MakeSyncScriptArguments : SelectionArguments
    {
        public MakeSyncScriptArguments(ProviderPlatforms platform)
            : base(platform)
        {
        }
    }

    public sealed class MakeDDLScriptArguments : SelectionArguments
    {
        public MakeDDLScriptArguments(ProviderPlatforms platform)
            : base(platform)
        {
        }
    }

    public sealed class DependModelSearcherArguments : SelectionArguments
    {
        public DependModelSearcherArguments(ProviderPlatforms platform)
            : base(platform)
        {
        }
    }

    public sealed class DependPairModelSearcherArguments : SelectionArguments
    {
        public DependPairModelSearcherArguments(ProviderPlatforms platform)
            : base(platform)
        {
        }
    }

    /// <summary>
    /// Derives from Arguments directly, so it carries no OptionsStorage and needs no platform.
    /// </summary>
    public sealed class CompareWithMappingArguments : Arguments
    {
        readonly MappingTable<string> m_mappingTable;

        readonly bool m_resetMapping;

        public CompareWithMappingArguments(MappingTable<string> mappingTable, bool resetMapping)
        {
            m_mappingTable = mappingTable;
            m_resetMapping = resetMapping;
        }

        public MappingTable<string> MappingTable
        {
            get { return m_mappingTable; }
        }

        public bool ResetMapping
        {
            get { return m_resetMapping; }
        }
    }

    /// <summary>
    /// Not sealed, so that DeployScriptArguments can add a script; the Deploy entry itself takes
    /// this base type. Both flags are fixed at construction and have no setters.
    /// </summary>
    public class DeployArguments : Arguments
    {
        readonly bool m_useTransaction;

        readonly bool m_ignoreInvalidObjects;

        public DeployArguments(bool useTransaction, bool ignoreInvalidObjects)
        {
            m_useTransaction = useTransaction;
            m_ignoreInvalidObjects = ignoreInvalidObjects;
        }

        public bool UseTransaction
        {
            get { return m_useTransaction; }
        }

        public bool IgnoreInvalidObjects
        {
            get { return m_ignoreInvalidObjects; }
        }
    }

    public sealed class DeployScriptArguments : DeployArguments
    {
        readonly ScriptTextStorage m_script;

        public DeployScriptArguments(ScriptTextStorage script, bool useTransaction, bool ignoreInvalidObjects)
            : base(useTransaction, ignoreInvalidObjects)
        {
            m_script = script;
        }

        public ScriptTextStorage Script
        {
            get { return m_script; }
        }
    }
}
