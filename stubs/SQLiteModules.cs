// Stand-in: the SQLite platform's modules, the comparison engine that a real platform brings.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Records;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair.Multi;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.Model.Pair.Single.Mapping;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Scripting;
using Quest.Schema.Common.Interfaces.Sources;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Modules;
using Quest.Schema.Common.OnionMechanism;
using Quest.Schema.Common.OnionMechanism.Layers;
using Quest.Schema.Common.OnionMechanism.Modules;
using Quest.Shared;
using Quest.Shared.Processing;

namespace Quest.Schema.SQLite
{
    abstract class SQLiteModule : Module
    {
        protected SQLiteModule(ModuleInfo info)
            : base(info, ProviderPlatforms.SQLite)
        {
        }

        protected static SourceInfoCollection GetSources(OnionContainer container)
        {
            return container.GetHigherValue<SourceInfoCollection>(OnionInfos.Sources);
        }

        protected static SQLiteModel GetModel(OnionContainer container, int? slotNumber)
        {
            return (SQLiteModel)container.GetHigherValue<SourceModelCollection>(OnionInfos.Models)[slotNumber.Value];
        }
    }

    sealed class SourcesLoaderModule : SQLiteModule
    {
        readonly bool m_scriptsOnly;

        public SourcesLoaderModule(ModuleInfo info, bool scriptsOnly)
            : base(info)
        {
            m_scriptsOnly = scriptsOnly;
        }

        protected override void Fill(ICallBack callback, OnionContainer container, Layer layer)
        {
            var models = m_scriptsOnly || Options.Get(CommonOptions.Module.SourcesLoader.NeedMerge)
                ? new SourceModelCollection(container.GetHigherValue<SourceModelCollection>(OnionInfos.Models))
                : new SourceModelCollection();
            foreach (var source in GetSources(container))
            {
                if (!m_scriptsOnly || source.Type == SourceInfoTypes.Script)
                {
                    models[source.SlotNumber.Value] = SQLiteModel.Load(source);
                }
            }
            layer.Set(OnionInfos.Models, models);
        }
    }

    sealed class CompareModule : SQLiteModule
    {
        readonly bool m_useMapping;

        public CompareModule(ModuleInfo info, bool useMapping)
            : base(info)
        {
            m_useMapping = useMapping;
        }

        protected override void Fill(ICallBack callback, OnionContainer container, Layer layer)
        {
            var sources = GetSources(container);
            var mapping = m_useMapping ? container.GetHigherValue<MappingTable<string>>(OnionInfos.MappingTable) : null;
            var pair = new SQLitePairModel(GetModel(container, sources.SourceSlotNumber), GetModel(container, sources.TargetSlotNumber), mapping);
            layer.Set(OnionInfos.PairModel, pair);
            layer.Set(OnionInfos.ObjectMessages, pair.GetObjectMessages());
        }
    }

    sealed class CompatibilityModule : SQLiteModule
    {
        public CompatibilityModule()
            : base(ModuleInfos.Compatibility)
        {
        }

        protected override void Fill(ICallBack callback, OnionContainer container, Layer layer)
        {
            var pair = container.GetHigherValue<ISinglePairModel>(OnionInfos.PairModel);
            pair.Messages.Add(new Message(MessageTypes.Warning, string.Format("The source is of {0} and the target of {1}.", pair.Source.Divisor.Name, pair.Target.Divisor.Name)));
        }
    }

    // Drops first; the multi-target one drops what it creates where that exists; DDL only creates.
    sealed class SynchronizerModule : SQLiteModule
    {
        readonly ModuleInfo m_info;

        public SynchronizerModule(ModuleInfo info)
            : base(info)
        {
            m_info = info;
        }

        protected override void Fill(ICallBack callback, OnionContainer container, Layer layer)
        {
            bool multiTarget = ReferenceEquals(m_info, ModuleInfos.MultiSynchronizer);
            var pairs = new List<ISinglePairModel>();
            if (multiTarget)
            {
                pairs.AddRange(container.GetHigherValue<IMultiPairModel>(OnionInfos.MultiPairModel).Pairs);
            }
            else if (ReferenceEquals(m_info, ModuleInfos.DDLActionGenerator))
            {
                pairs.Add(new SQLitePairModel(GetModel(container, GetSources(container).SourceSlotNumber), SQLiteModel.Empty, null));
            }
            else
            {
                pairs.Add(container.GetHigherValue<ISinglePairModel>(OnionInfos.PairModel));
            }
            var selected = container.GetHigherValue<SelectedObjectCollection>(OnionInfos.SelectedObjects);
            var drops = new Dictionary<SearchLevels<string>, SQLiteObject>();
            var creates = new Dictionary<SearchLevels<string>, SQLiteObject>();
            foreach (SQLitePairModel pair in pairs)
            {
                foreach (var difference in pair.Differences)
                {
                    if (!ReferenceEquals(selected, null) && !selected.Contains(difference.Key)) continue;
                    var dropped = ReferenceEquals(difference.Target, null) && multiTarget ? difference.Source : difference.Target;
                    if (!ReferenceEquals(dropped, null))
                    {
                        drops[dropped.Key] = dropped;
                    }
                    if (!ReferenceEquals(difference.Source, null))
                    {
                        creates[difference.Source.Key] = difference.Source;
                    }
                }
            }
            var actions = new SQLiteActionContainer();
            var messages = new MessageContainer<int>();
            foreach (var obj in drops.Values)
            {
                var action = actions.Add(ActionTypes.Drop, obj);
                if (obj.Type == "table")
                {
                    messages.Add(action.Id, new MessageList { new Message(MessageTypes.Warning, "Table " + obj.Name + " will be dropped.") });
                }
            }
            foreach (var obj in SQLiteObject.InCreateOrder(creates.Values))
            {
                actions.Add(ActionTypes.Create, obj);
            }
            layer.Set(OnionInfos.Actions, actions);
            layer.Set(OnionInfos.ActionMessages, messages);
        }
    }

    sealed class ScriptGeneratorModule : SQLiteModule
    {
        public ScriptGeneratorModule()
            : base(ModuleInfos.ScriptGenerator)
        {
        }

        protected override void Fill(ICallBack callback, OnionContainer container, Layer layer)
        {
            var text = new StringBuilder();
            var locations = new Dictionary<int, ScriptLocation>();
            foreach (SQLiteAction action in container.GetHigherValue<IActionContainer>(OnionInfos.Actions))
            {
                locations.Add(action.Id, new ScriptLocation(text.Length));
                text.Append(action.Sql).Append(";\n");
            }
            layer.Set(OnionInfos.ScriptContainer, new ScriptContainer<int>(new ScriptTextStorage(text.ToString()), locations));
        }
    }

    sealed class GenerateMappingModule : SQLiteModule
    {
        public GenerateMappingModule()
            : base(ModuleInfos.GenerateMapping)
        {
        }

        protected override void Fill(ICallBack callback, OnionContainer container, Layer layer)
        {
            var mapping = new MappingTable<string>();
            foreach (var pair in ((SQLitePairModel)container.GetHigherValue<ISinglePairModel>(OnionInfos.PairModel)).Pairs)
            {
                if (!ReferenceEquals(pair.Source, null) && !ReferenceEquals(pair.Target, null))
                {
                    mapping[pair.Source.Name] = pair.Target.Name;
                }
            }
            layer.Set(OnionInfos.MappingTable, mapping);
        }
    }

    sealed class MultiCompareModule : SQLiteModule
    {
        public MultiCompareModule()
            : base(ModuleInfos.MultiCompare)
        {
        }

        protected override void Fill(ICallBack callback, OnionContainer container, Layer layer)
        {
            var sources = GetSources(container);
            var source = SQLiteModel.Load(sources.Source);
            var models = new SourceModelCollection { { sources.SourceSlotNumber.Value, source } };
            var multiPairModel = new SQLiteMultiPairModel();
            foreach (var target in sources.Where(s => !ReferenceEquals(s, sources.Source)))
            {
                var model = SQLiteModel.Load(target);
                models.Add(target.SlotNumber.Value, model);
                multiPairModel.Pairs.Add(new SQLitePairModel(source, model, null));
            }
            layer.Set(OnionInfos.Models, models);
            layer.Set(OnionInfos.MultiPairModel, multiPairModel);
        }
    }

    sealed class NormalizationModule : SQLiteModule
    {
        public NormalizationModule()
            : base(ModuleInfos.Normalization)
        {
        }

        protected override void Fill(ICallBack callback, OnionContainer container, Layer layer)
        {
            var models = new SourceModelCollection();
            foreach (var pair in container.GetHigherValue<SourceModelCollection>(OnionInfos.Models))
            {
                models.Add(pair.Key, ((SQLiteModel)pair.Value).Normalize());
            }
            layer.Set(OnionInfos.Models, models);
        }
    }

    sealed class DependsSearcherModule : SQLiteModule
    {
        readonly bool m_pairModel;

        public DependsSearcherModule(ModuleInfo info, bool pairModel)
            : base(info)
        {
            m_pairModel = pairModel;
        }

        protected override void Fill(ICallBack callback, OnionContainer container, Layer layer)
        {
            var pair = container.GetHigherValue<ISinglePairModel>(OnionInfos.PairModel);
            var manager = m_pairModel
                ? new SQLiteDependObjectManager((SQLiteModel)pair.Source, (SQLiteModel)pair.Target)
                : new SQLiteDependObjectManager(GetModel(container, GetSources(container).SourceSlotNumber));
            layer.Set(OnionInfos.SelectedObjects, manager.GetDependObjects(container.GetHigherValue<SelectedObjectCollection>(OnionInfos.SelectedObjects)));
        }
    }
}
