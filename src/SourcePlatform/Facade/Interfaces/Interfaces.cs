/*
 * Declares the abstract service that creates facades for a platform, and the enums for run mode,
 * model, DDL view and result. OperationContext describes a run's work databases and its thread
 * settings. CommonOperationsService runs a script on one connection, optionally inside a
 * transaction, and turns any failure into a warning or an error exception according to the
 * options.
 */
using System;
using System.Collections.Generic;
using Quest.Schema.Common.Facade.Interfaces.MultiTarget;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Exceptions;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Scripting;
using Quest.Shared;
using Quest.Shared.Data;
using Quest.Shared.Processing;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.Common.Facade.Interfaces
{
    public abstract class SchemaFacadeService
    {
        public abstract ProviderPlatforms Platform { get; }

        public abstract IFacade CreateFacade(MultiThreadingOptions options);

        public abstract IDependObjectManager GetDependObjectManager(ISinglePairModel model, OptionsStorage options);
    }

    public enum RunModes
    {
        SingleDatabaseRun,
        MultiDatabaseRun
    }

    public enum FacadeModel
    {
        Source,
        Target,
        Result
    }

    public enum PairModelDDLScriptViews
    {
        Source,
        Target
    }

    /// <summary>
    /// Ordered from best to worst. GetResultFromOperationResultCollection compares these values
    /// with &lt; and &gt;=, so reordering the members changes its results.
    /// </summary>
    public enum ResultValue
    {
        Success = 0,
        Warning,
        PartialFailure,
        AbortedWarning,
        FailureSaveWorkDatabase,
        Failure
    }

    public abstract class OperationContext
    {
        public abstract RunModes RunMode { get; }

        public abstract WorkDatabasesCollection WorkDatabases { get; }

        public abstract IList<int> ValidWorkDatabaseIndexes { get; }

        public abstract IList<int> LastOperationWorkDatabaseIndexes { get; }

        public abstract MultiThreadingOptions MultiThreadingOptions { get; }

        public abstract void SetLastOperationWorkDatabaseIndexes(List<int> value);

        public abstract ThreadPoolManager<T> InitThreadManager<T>(int capacityThreads, ICallBack callback, bool enableThreadEvents);

        public abstract void RunThreadManager<T>(ThreadPoolManager<T> threadManager);
    }

    public class CommonOperationsService
    {
        public void RunScript(ICallBack callback, IScriptRunner conn, ScriptTextStorage script, OptionsStorage options)
        {
            bool useTransaction = options.Get(CommonOptions.CommonOperations.RunScript.UseTransaction);
            if (useTransaction)
            {
                conn.BeginTransaction();
            }
            try
            {
                // The whole script text goes to a single Execute call.
                conn.Execute(script.Text);
                // Commit is inside the try, so a failing commit is also rolled back and reported
                // like an execution error.
                if (useTransaction)
                {
                    conn.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                if (useTransaction)
                {
                    conn.RollbackTransaction();
                }
                // The failure is wrapped as a RunScriptException, then rethrown as a
                // WarningException when IgnoreInvalidObjects is set, or as an ErrorException
                // otherwise; both keep the wrapper as their inner exception.
                var error = new RunScriptException(ex.Message, ex);
                if (options.Get(CommonOptions.CommonOperations.RunScript.IgnoreInvalidObjects))
                {
                    throw new WarningException(error.Message, error);
                }
                throw new ErrorException(error.Message, error);
            }
        }
    }
}
