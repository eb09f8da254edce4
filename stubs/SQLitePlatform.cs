// Stand-in: the SQLite platform, the caller that brings its services and modules to this library.
using Quest.Schema.Common.Facade;
using Quest.Schema.Common.Facade.Interfaces;
using Quest.Schema.Common.Facade.Interfaces.Operations.Base;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Viewer;
using Quest.Schema.Common.Modules;
using Quest.Schema.Common.OnionMechanism;
using Quest.Shared;
using Quest.Shared.DependencyInjection;
using Quest.Shared.Processing;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.SQLite
{
    public static class SQLitePlatform
    {
        public static void Register()
        {
            var container = GlobalServices.GetContainer(ProviderPlatforms.SQLite);
            container.Register<SchemaFacadeService>(new SQLiteFacadeService());
            var modules = new ModuleService();
            modules.Register(ModuleInfos.SourcesLoader, () => new SourcesLoaderModule(ModuleInfos.SourcesLoader, false));
            modules.Register(ModuleInfos.ScriptParser, () => new SourcesLoaderModule(ModuleInfos.ScriptParser, true));
            modules.Register(ModuleInfos.Compare, () => new CompareModule(ModuleInfos.Compare, false));
            modules.Register(ModuleInfos.ReCompareWithMapping, () => new CompareModule(ModuleInfos.ReCompareWithMapping, true));
            modules.Register(ModuleInfos.Compatibility, () => new CompatibilityModule());
            modules.Register(ModuleInfos.GenerateMapping, () => new GenerateMappingModule());
            modules.Register(ModuleInfos.MultiCompare, () => new MultiCompareModule());
            modules.Register(ModuleInfos.Synchronizer, () => new SynchronizerModule(ModuleInfos.Synchronizer));
            modules.Register(ModuleInfos.MultiSynchronizer, () => new SynchronizerModule(ModuleInfos.MultiSynchronizer));
            modules.Register(ModuleInfos.DDLActionGenerator, () => new SynchronizerModule(ModuleInfos.DDLActionGenerator));
            modules.Register(ModuleInfos.ScriptGenerator, () => new ScriptGeneratorModule());
            modules.Register(ModuleInfos.Normalization, () => new NormalizationModule());
            modules.Register(ModuleInfos.ModelDependsSearcher, () => new DependsSearcherModule(ModuleInfos.ModelDependsSearcher, false));
            modules.Register(ModuleInfos.PairModelDependsSearcher, () => new DependsSearcherModule(ModuleInfos.PairModelDependsSearcher, true));
            container.Register(modules);
            container.Register(new SchemaViewerService(new ViewTemplates("SQLite model", "SQLite pair model")));
            container.Register(new CommonOperationsService());
        }
    }

    public sealed class SQLiteFacadeService : SchemaFacadeServiceBase
    {
        public override ProviderPlatforms Platform
        {
            get { return ProviderPlatforms.SQLite; }
        }

        public override IDependObjectManager GetDependObjectManager(ISinglePairModel model, OptionsStorage options)
        {
            return new SQLiteDependObjectManager((SQLiteModel)model.Source, (SQLiteModel)model.Target);
        }

        protected override FacadeOperationMap GenerateOperationMap()
        {
            return new SQLiteFacadeOperations().GetWrapperOperationMap();
        }
    }

    public sealed class SQLiteFacadeOperations : FacadeOperations
    {
        protected override void Operation_Backup(ICallBack callback, FacadeRunContext context, EmptyArguments arguments)
        {
            ThreadPoolManager<int> manager = context.OperationContext.InitThreadManager<int>(context.OperationContext.ValidWorkDatabaseIndexes.Count, callback, true);
            foreach (int index in context.OperationContext.ValidWorkDatabaseIndexes)
            {
                var runner = (SQLiteScriptRunner)context.OperationContext.WorkDatabases[index].Conn;
                manager.AddProcess(index, cb => runner.Backup());
            }
            context.OperationContext.RunThreadManager(manager);
        }
    }
}
