/*
 * Builds a multi-target sync script in two steps. A non-null selection is first set on the
 * context. Then the multi synchronizer and the script generator run in order, each taking half of
 * the caller's progress range. The run stops early if the caller aborts.
 */
using Quest.Schema.Common.Facade.Interfaces.Operations;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.OnionMechanism;
using Quest.Shared.Processing;

namespace Quest.Schema.Common.Facade
{
    public abstract partial class FacadeOperations
    {
        protected static void Operation_MakeMultiSyncScript(ICallBack callback, FacadeRunContext context, MakeSyncScriptArguments arguments)
        {
            if (!ReferenceEquals(arguments.SelectedObjects, null))
            {
                context.DirectSet(CommonOptions.Module.DirectSet.SelectedObjects, arguments.SelectedObjects);
            }
            // The callback must be non-null because it is read here before MultiProcess replaces
            // any null. Returning at either abort check skips EndProcess, so progress is not set
            // to 100.
            if (callback.IsAborted) return;
            MultiProcess process = new MultiProcess(MultiProcessTypes.ProcessesOnly, callback);
            process.AddProcesses(2);
            context.RunModule(ModuleInfos.MultiSynchronizer, process.NextProcess(), arguments.Options, ApplyConfig.Copy);
            if (callback.IsAborted) return;
            context.RunModule(ModuleInfos.ScriptGenerator, process.NextProcess(), arguments.Options, ApplyConfig.Copy);
            process.EndProcess();
        }
    }
}
