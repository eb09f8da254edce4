/*
 * Implements the common facade operations as handlers that set up and run onion-mechanism modules
 * through a FacadeRunContext, and binds them to operation keys in a FacadeOperationMap. Most
 * handlers first push input into the context with DirectSet and then run one or more modules in a
 * fixed order, checking the callback for abort between steps. Handlers with several steps split
 * the work with a MultiProcess whose sub-processes are handed out by NextProcess in the order they
 * were added. Later steps read earlier results back from the sync container, such as the pair
 * model after a comparison or the script container after script generation.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Quest.Schema.Common.Facade.Interfaces;
using Quest.Schema.Common.Facade.Interfaces.MultiTarget;
using Quest.Schema.Common.Facade.Interfaces.Operations;
using Quest.Schema.Common.Facade.Interfaces.Operations.Base;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Base;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Scripting;
using Quest.Schema.Common.Interfaces.Sources;
using Quest.Schema.Common.OnionMechanism;
using Quest.Schema.Common.OnionMechanism.Layers;
using Quest.Shared;
using Quest.Shared.IO;
using Quest.Shared.Processing;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.Common.Facade
{
    public abstract partial class FacadeOperations
    {
        /// <summary>
        /// Each platform supplies its own backup handler, which the map registers under MakeBackup.
        /// </summary>
        protected abstract void Operation_Backup(ICallBack callback, FacadeRunContext context, EmptyArguments arguments);

        /// <summary>
        /// This is virtual so a platform can add or replace entries. Each key is bound to the
        /// handler that runs for that operation.
        /// </summary>
        public virtual FacadeOperationMap GetWrapperOperationMap()
        {
            FacadeOperationMap map = new FacadeOperationMap(15);
            map.Add(CommonOperations.LoadSources, Operation_LoadSources);
            map.Add(CommonOperations.ParseScript, Operation_ParseScript);
            map.Add(CommonOperations.Compare, Operation_Compare);
            map.Add(CommonOperations.PrepareMapping, Operation_PrepareMapping);
            map.Add(CommonOperations.CompareWithMapping, Operation_CompareWithMapping);
            map.Add(CommonOperations.ImpactAnalysis, Operation_ImpactAnalysis);
            map.Add(CommonOperations.MakeSyncScript, Operation_MakeSyncScript);
            map.Add(CommonOperations.MakeRollbackScript, Operation_MakeRollbackScript);
            map.Add(CommonOperations.MultiCompare, Operation_MultiCompare);
            map.Add(CommonOperations.MakeMultiSyncScript, Operation_MakeMultiSyncScript);
            map.Add(CommonOperations.Deploy, Operation_Deploy);
            map.Add(CommonOperations.DeployScript, Operation_ScriptDeploy);
            map.Add(CommonOperations.MakeBackup, Operation_Backup);
            map.Add(CommonOperations.Normalization, Operation_Normalization);
            map.Add(CommonOperations.MakeDDLScript, Operation_MakeDDLScript);
            map.Add(CommonOperations.FindModelDependencies, Operation_FindModelDependencies);
            map.Add(CommonOperations.FindPairModelDependencies, Operation_FindPairModelDependencies);
            return map;
        }

        protected static void Operation_LoadSources(ICallBack callback, FacadeRunContext context, SourcesArguments arguments)
        {
            // The sources are set in the context before the loader runs. The loader first gets the
            // threading options from the operation context, and the caller's options are then
            // applied with Copy.
            context.DirectSet(CommonOptions.Module.DirectSet.Sources, arguments.Collection);
            OnionMechanism.Modules.Module module = context.GetModule(ModuleInfos.SourcesLoader);
            module.Options.Set(CommonOptions.Module.SourcesLoader.ThreadingOptions, context.OperationContext.MultiThreadingOptions);
            module.Options.Apply(arguments.Options, ApplyConfig.Copy);
            context.RunModule(module, callback);
        }

        protected static void Operation_ParseScript(ICallBack callback, FacadeRunContext context, ParseScriptArguments arguments)
        {
            context.RunModule(ModuleInfos.ScriptParser, callback, arguments.Options);
        }

        protected void Operation_Compare(ICallBack callback, FacadeRunContext context, CompareArguments arguments)
        {
            // Three sub-processes are added and used in order: adaptation, comparison and
            // compatibility. The third is taken only when the divisors differ, and EndProcess
            // closes the group in either case.
            MultiProcess compareProcesses = new MultiProcess(MultiProcessTypes.ProcessesOnly, callback);
            compareProcesses.AddProcess(8);
            compareProcesses.AddProcess(16);
            compareProcesses.AddProcess(8);
            // Each abort check returns at once, which skips the remaining steps and the EndProcess
            // call.
            if (callback.IsAborted) return;
            Operation_Compare_Adaptation(compareProcesses.NextProcess(), context);
            if (callback.IsAborted) return;
            context.RunModule(ModuleInfos.Compare, compareProcesses.NextProcess(), arguments.Options);
            if (callback.IsAborted) return;
            // This reads back the pair model that the Compare module produced. ReferenceEquals
            // compares identity, so compatibility runs only when source and target hold different
            // Divisor instances, even if those instances are equal in value.
            ISinglePairModel model = context.SyncContext.Container.GetHigherValue<ISinglePairModel>(OnionInfos.PairModel);
            if (!ReferenceEquals(model.Source.Divisor, model.Target.Divisor))
            {
                context.RunModule(ModuleInfos.Compatibility, compareProcesses.NextProcess());
            }
            compareProcesses.EndProcess();
        }

        /// <summary>
        /// Derived platforms can use this hook, which runs with the first sub-process before the
        /// Compare module. The base version does nothing.
        /// </summary>
        protected virtual void Operation_Compare_Adaptation(ICallBack callback, FacadeRunContext context)
        {
        }

        protected static void Operation_PrepareMapping(ICallBack callback, FacadeRunContext context, EmptyArguments arguments)
        {
            context.RunModule(ModuleInfos.GenerateMapping, callback);
        }

        protected static void Operation_CompareWithMapping(ICallBack callback, FacadeRunContext context, CompareWithMappingArguments arguments)
        {
            // The mapping table is pushed only when ResetMapping is set. Otherwise the recompare
            // runs without a new DirectSet of the table.
            if (arguments.ResetMapping)
            {
                context.DirectSet(CommonOptions.Module.DirectSet.MappingTable, arguments.MappingTable);
            }
            context.RunModule(ModuleInfos.ReCompareWithMapping, callback);
        }

        /// <summary>
        /// This handler is private, so it can only be reached through the map entry for
        /// MultiCompare.
        /// </summary>
        private void Operation_MultiCompare(ICallBack callback, FacadeRunContext context, MultiCompareArguments arguments)
        {
            context.DirectSet(CommonOptions.Module.DirectSet.Sources, arguments.Collection);
            context.RunModule(ModuleInfos.MultiCompare, callback, arguments.Options);
        }

        protected static void Operation_MakeSyncScript(ICallBack callback, FacadeRunContext context, MakeSyncScriptArguments arguments)
        {
            // The handler delegates to MakeSyncScript. The rollback handler calls that same logic
            // directly with one of its own sub-processes.
            MakeSyncScript(callback, context, arguments);
        }

        protected static void MakeSyncScript(ICallBack callback, FacadeRunContext context, MakeSyncScriptArguments arguments)
        {
            // When SelectedObjects is null, nothing is pushed for the selection.
            if (!ReferenceEquals(arguments.SelectedObjects, null))
            {
                context.DirectSet(CommonOptions.Module.DirectSet.SelectedObjects, arguments.SelectedObjects);
            }
            string generationFilePath = arguments.Options.Get(CommonOptions.Model.Sync.GenerationFilePath);
            string error;
            // The file is created before any module runs, so a path that cannot be created fails
            // early with an ApplicationException, before any synchronizer work.
            if (!string.IsNullOrEmpty(generationFilePath))
            {
                if (!PathHelper.TryCreateFile(generationFilePath, out error))
                {
                    throw new ApplicationException(error);
                }
            }
            if (callback.IsAborted) return;
            // There are two sub-processes: the synchronizer, then the script generator, each with
            // the caller's options applied by Copy. An abort after the first one skips generation.
            MultiProcess process = new MultiProcess(MultiProcessTypes.ProcessesOnly, callback);
            process.AddProcesses(2);
            context.RunModule(ModuleInfos.Synchronizer, process.NextProcess(), arguments.Options, ApplyConfig.Copy);
            if (callback.IsAborted) return;
            context.RunModule(ModuleInfos.ScriptGenerator, process.NextProcess(), arguments.Options, ApplyConfig.Copy);
            if (!string.IsNullOrEmpty(generationFilePath))
            {
                // The file is created again, and then the script storage from the container is
                // copied into it.
                if (!PathHelper.TryCreateFile(generationFilePath, out error))
                {
                    throw new ApplicationException(error);
                }
                context.SyncContext.Container.GetHigherValue<IScriptContainer<int>>(OnionInfos.ScriptContainer).Storage.CopyToFile(generationFilePath);
            }
            process.EndProcess();
        }

        protected static void Operation_ImpactAnalysis(ICallBack callback, FacadeRunContext context, EmptyArguments arguments)
        {
        }

        public static void Operation_Normalization(ICallBack callback, FacadeRunContext context, NormalizationArguments arguments)
        {
            context.RunModule(ModuleInfos.Normalization, callback, arguments.Options);
        }

        public static void Operation_MakeDDLScript(ICallBack callback, FacadeRunContext context, MakeDDLScriptArguments arguments)
        {
            // This follows the same two-step pattern as MakeSyncScript. The DDL action generator
            // takes the synchronizer's place, and no output file is written.
            if (callback.IsAborted) return;
            if (!ReferenceEquals(arguments.SelectedObjects, null))
            {
                context.DirectSet(CommonOptions.Module.DirectSet.SelectedObjects, arguments.SelectedObjects);
            }
            if (callback.IsAborted) return;
            MultiProcess process = new MultiProcess(MultiProcessTypes.ProcessesOnly, callback);
            process.AddProcesses(2);
            context.RunModule(ModuleInfos.DDLActionGenerator, process.NextProcess(), arguments.Options, ApplyConfig.Copy);
            if (callback.IsAborted) return;
            context.RunModule(ModuleInfos.ScriptGenerator, process.NextProcess(), arguments.Options, ApplyConfig.Copy);
            process.EndProcess();
        }

        public static void Operation_FindModelDependencies(ICallBack callback, FacadeRunContext context, DependModelSearcherArguments arguments)
        {
            if (callback.IsAborted) return;
            if (!ReferenceEquals(arguments.SelectedObjects, null))
            {
                context.DirectSet(CommonOptions.Module.DirectSet.SelectedObjects, arguments.SelectedObjects);
            }
            if (callback.IsAborted) return;
            // The search is forced to compute dependencies for all objects at once. The caller's
            // options are stored as a single option value, unlike the pair-model handler, which
            // applies them with Copy.
            OnionMechanism.Modules.Module module = context.GetModule(ModuleInfos.ModelDependsSearcher);
            module.Options.Set(CommonOptions.Module.Depends.CalculateDependsForAllAtOnce, true);
            module.Options.Set(CommonOptions.Module.Depends.Options, arguments.Options);
            context.RunModule(module, callback);
            // Unlike most handlers here, this one ends the callback itself once the module has
            // run.
            callback.EndProcess();
        }
        public static void Operation_FindPairModelDependencies(ICallBack callback, FacadeRunContext context, DependPairModelSearcherArguments arguments)
        {
            if (callback.IsAborted) return;
            if (!ReferenceEquals(arguments.SelectedObjects, null))
            {
                context.DirectSet(CommonOptions.Module.DirectSet.SelectedObjects, arguments.SelectedObjects);
            }
            if (callback.IsAborted) return;
            // The pair-model dependency searcher is likewise forced to compute everything at once.
            // This handler also ends the callback itself.
            OnionMechanism.Modules.Module module = context.GetModule(ModuleInfos.PairModelDependsSearcher);
            module.Options.Set(CommonOptions.Module.PairModelDepends.CalculateDependsForAllAtOnce, true);
            module.Options.Apply(arguments.Options, ApplyConfig.Copy);
            context.RunModule(module, callback);
            
            callback.EndProcess();
        }
        
        /// <summary>
        /// The handler clones the current target into a new slot and reloads it. It then compares
        /// the original target, as source, with the reloaded clone, as target, and keeps the
        /// generated sync script as RollbackScript.
        /// </summary>
        protected static void Operation_MakeRollbackScript(ICallBack callback, FacadeRunContext context, EmptyArguments arguments)
        {
            // This counts the DirectSet calls made here, and each one is matched by one
            // RemoveModule(DirectSet) at the end, even after an abort. For example, an abort right
            // after the loader leaves 1 set to remove, while a full run leaves 3.
            int dropCount = 0;
            MultiProcess process = new MultiProcess(MultiProcessTypes.ProcessesOnly, callback);
            // These three sub-processes are for the loader, the comparison and the sync script, in
            // that order.
            process.AddProcess(8);
            process.AddProcess(2);
            process.AddProcess(4);
            SourceInfoCollection oldCollection = context.SyncContext.Container.GetHigherValue<SourceInfoCollection>(OnionInfos.Sources);
            SourceInfo oldTarget = oldCollection.Target;
            SourceInfo newTarget = oldCollection.Target.Clone();
            // The clone takes NextSlotNumber, so it sits in a slot that differs from the original
            // target's.
            newTarget.SetSlotNumber(oldCollection.NextSlotNumber);
            oldCollection = new SourceInfoCollection();
            oldCollection.Add(newTarget);
            context.DirectSet(CommonOptions.Module.DirectSet.Sources, oldCollection);
            ++dropCount;
            if (!callback.IsAborted)
            {
                OnionMechanism.Modules.Module loader = context.GetModule(ModuleInfos.SourcesLoader);
                // NeedMerge is set on the loader, which runs on the collection holding only the
                // cloned target.
                loader.Options.Set(CommonOptions.Module.SourcesLoader.NeedMerge, true);
                context.RunModule(loader, process.NextProcess());
                if (!callback.IsAborted)
                {
                    // The second collection pairs the original target as source with the reloaded
                    // clone as target.
                    SourceInfoCollection newCollection = new SourceInfoCollection();
                    newCollection.AddSource(oldTarget);
                    newCollection.AddTarget(newTarget);
                    context.DirectSet(CommonOptions.Module.DirectSet.Sources, newCollection);
                    ++dropCount;
                    if (!callback.IsAborted)
                    {
                        context.RunModule(ModuleInfos.Compare, process.NextProcess());
                        if (!callback.IsAborted)
                        {
                            // SelectedObjects is pushed as null, and this counts as the third
                            // DirectSet.
                            context.DirectSet<SelectedObjectCollection>(CommonOptions.Module.DirectSet.SelectedObjects, null);
                            ++dropCount;
                            MakeSyncScript(process.NextProcess(), context, new MakeSyncScriptArguments(context.Platform));
                            // The rollback script is taken from the script container that
                            // MakeSyncScript just filled.
                            context.SyncContext.RollbackScript = context.SyncContext.Container.GetHigherValue<IScriptContainer<int>>(OnionInfos.ScriptContainer).Storage;
                        }
                    }
                }
            }
            // This runs whether or not the steps above finished, and removes exactly as many
            // DirectSet modules as were pushed.
            for (int i = 0; i < dropCount; ++i)
            {
                context.SyncContext.Container.RemoveModule(ModuleInfos.DirectSet);
            }
            process.EndProcess();
        }

        protected virtual void Operation_ScriptDeploy(ICallBack callback, FacadeRunContext context, DeployScriptArguments arguments)
        {
            // The thread manager gets one slot per valid work database index. The options storage
            // is built once and shared by every per-database run.
            ThreadPoolManager<int> manager = context.OperationContext.InitThreadManager<int>(context.OperationContext.ValidWorkDatabaseIndexes.Count, callback, true);
            CommonOperationsService service = context.DIContainer.Get<CommonOperationsService>();
            OptionsStorage options = new OptionsStorage(context.Platform, true, OptionGroups.CommonOperations.RunScript);
            options.Set(CommonOptions.CommonOperations.RunScript.UseTransaction, arguments.UseTransaction);
            options.Set(CommonOptions.CommonOperations.RunScript.IgnoreInvalidObjects, arguments.IgnoreInvalidObjects);
            foreach (int index in context.OperationContext.ValidWorkDatabaseIndexes)
            {
                // db is declared inside the loop, so each lambda captures its own database. Each
                // process is keyed by its database index.
                WorkDatabase db = context.OperationContext.WorkDatabases[index];
                manager.AddProcess(index, cb=>service.RunScript (cb, db.Conn, arguments.Script, options));
            }
            context.OperationContext.RunThreadManager (manager);
        }

        protected void Operation_Deploy(ICallBack callback, FacadeRunContext context, DeployArguments arguments)
        {
            // If there is no script container, storage stays null and is passed on as the script.
            // The call goes through the virtual ScriptDeploy, so an override of it applies to both
            // operations.
            IScriptContainer<int> container = context.SyncContext.Container.GetHigherValue<IScriptContainer<int>>(OnionInfos.ScriptContainer);
            ScriptTextStorage storage = null;
            if (!ReferenceEquals(container, null))
            {
                storage = container.Storage;
            }
            DeployScriptArguments newArguments = new DeployScriptArguments(storage, arguments.UseTransaction, arguments.IgnoreInvalidObjects);
            Operation_ScriptDeploy(callback, context, newArguments);
        }
    }
}
