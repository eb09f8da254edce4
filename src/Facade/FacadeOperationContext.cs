/*
 * Holds the state an operation sees during a facade run: whether it targets one database or
 * several, the work databases and their indexes, and the threading options. The constructor picks
 * multi-database mode only when a non-empty dictionary of script runners is given, and turns each
 * key into an index. The index list of the last operation falls back to the valid indexes until
 * one is set. Thread managers are built here and run with the configured thread count, and
 * collected worker exceptions are rethrown as one FacadeMultiException.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Facade.Interfaces;
using Quest.Schema.Common.Facade.Interfaces.Exceptions;
using Quest.Schema.Common.Facade.Interfaces.MultiTarget;
using Quest.Shared.Data;
using Quest.Shared.Processing;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.Common.Facade
{
    public sealed class FacadeOperationContext : OperationContext
    {
        readonly MultiThreadingOptions m_options;

        readonly RunModes m_runMode;

        readonly WorkDatabasesCollection m_workDatabases;

        /// <summary>
        /// Stays null in single-database mode unless it is replaced through
        /// SetValidWorkDatabaseIndexes.
        /// </summary>
        IList<int> m_validWorkDatabaseIndexes;

        /// <summary>
        /// Null means no operation has recorded its own indexes yet, which makes
        /// LastOperationWorkDatabaseIndexes fall back to the valid indexes.
        /// </summary>
        List<int> m_lastOperationWorkDatabaseIndexes;

        readonly FacadeRunContext m_runContext;

        public FacadeOperationContext(MultiThreadingOptions options, IDictionary<int, IScriptRunner> workDatabases, FacadeRunContext runContext)
        {
            if (ReferenceEquals(options, null)) {
                throw new System.ArgumentNullException(nameof(options));
            }

            if (!ReferenceEquals(workDatabases, null) && workDatabases.Count > 0) {
                m_runMode = RunModes.MultiDatabaseRun;

                // Reads runContext.Platform, so runContext must not be null when work databases
                // are given.
                m_workDatabases = new WorkDatabasesCollection(runContext.Platform, workDatabases.Count);
                m_validWorkDatabaseIndexes = new List<int>(workDatabases.Count);

                // Index order follows the dictionary's enumeration order; for keys 3 and 7 the
                // valid indexes become [3, 7].
                foreach (var kvp in workDatabases) {
                    var workDatabase = new WorkDatabase(kvp.Key, kvp.Value);

                    m_workDatabases.Add(workDatabase);
                    m_validWorkDatabaseIndexes.Add(kvp.Key);
                }
            } else {
                m_runMode = RunModes.SingleDatabaseRun;
                m_workDatabases = null;
            }

            m_lastOperationWorkDatabaseIndexes = null;

            m_options = options;
            m_runContext = runContext;
        }

        public FacadeRunContext RunContext {
            get { return m_runContext; }
        }

        public override RunModes RunMode {
            get { return m_runMode; }
        }

        public override WorkDatabasesCollection WorkDatabases {
            get { return m_workDatabases; }
        }

        public override IList<int> ValidWorkDatabaseIndexes {
            get { return m_validWorkDatabaseIndexes; }
        }

        public override IList<int> LastOperationWorkDatabaseIndexes {
            // Before any call to SetLastOperationWorkDatabaseIndexes, or after it is passed null,
            // this returns the valid indexes.
            get { return m_lastOperationWorkDatabaseIndexes ?? m_validWorkDatabaseIndexes; }
        }

        public override MultiThreadingOptions MultiThreadingOptions {
            get { return m_options; }
        }

        public override void SetLastOperationWorkDatabaseIndexes(List<int> value)
        {
            m_lastOperationWorkDatabaseIndexes = value;
        }

        public override ThreadPoolManager<T> InitThreadManager<T>(int capacityThreads, ICallBack callback, bool enableThreadEvents)
        {
            // With thread events disabled, the given callback is wrapped in a MultiCallBack that
            // holds only it; otherwise it is passed through unchanged.
            if (!enableThreadEvents) {
                callback = new MultiCallBack(new[] { callback });
            }

            return new ThreadPoolManager<T>(capacityThreads, callback) {
                CalcPercents = true,
                AllowCancelation = true
            };
        }

        public override void RunThreadManager<T>(ThreadPoolManager<T> threadManager)
        {
            var results = threadManager.Run(m_options.UsingCountOfThreads);

            // Any exception collected from the workers fails the whole run, and the thrown
            // exception carries the entire table, not just the first error.
            if (results.ExceptionTable.Count > 0) {
                throw new FacadeMultiException<T>(results.ExceptionTable);
            }
        }

        internal void SetValidWorkDatabaseIndexes(List<int> validIndexes)
        {
            m_validWorkDatabaseIndexes = validIndexes;
        }
    }
}
