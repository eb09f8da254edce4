/*
 * Tracks the databases that a multi-target run works on. Each WorkDatabase pairs an id and a
 * script runner with a list of operation results, and IsValidForOperation depends on that list.
 * The collection indexes databases by Id. OperationResult combines many results into one overall
 * value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Quest.Shared;
using Quest.Shared.Data;

namespace Quest.Schema.Common.Facade.Interfaces.MultiTarget
{
    public sealed class WorkDatabase
    {
        readonly int m_id;

        readonly IScriptRunner m_conn;

        readonly List<OperationResult> m_results = new List<OperationResult>();

        public WorkDatabase(int id, IScriptRunner conn)
        {
            m_id = id;
            m_conn = conn;
        }

        public int Id
        {
            get { return m_id; }
        }

        public IScriptRunner Conn
        {
            get { return m_conn; }
        }

        public OperationResult LastOperationResult
        {
            // Null until a first result has been added.
            get { return m_results.LastOrDefault(); }
        }

        public bool IsValidForOperation
        {
            // Only a recorded Failure makes a database invalid; FailureSaveWorkDatabase and milder
            // results leave it usable.
            get { return !m_results.Any(r => r.Result == ResultValue.Failure); }
        }

        public void AddOperationResult(OperationResult result)
        {
            m_results.Add(result);
        }
    }

    public sealed class WorkDatabasesCollection : KeyedCollection<int, WorkDatabase>
    {
        public WorkDatabasesCollection(ProviderPlatforms platform, int capacity)
        {
        }

        /// <summary>
        /// Keys items by Id, so adding two databases with the same Id throws ArgumentException.
        /// </summary>
        protected override int GetKeyForItem(WorkDatabase item)
        {
            return item.Id;
        }
    }

    public sealed class OperationResult
    {
        readonly ResultValue m_result;

        readonly Exception m_exception;

        public OperationResult(int index, ResultValue result, DateTime time, Exception exception)
        {
            m_result = result;
            m_exception = exception;
        }

        public ResultValue Result
        {
            get { return m_result; }
        }

        public Exception Exception
        {
            get { return m_exception; }
        }

        // The worst result, but PartialFailure where some databases failed and others did not.
        public static ResultValue GetResultFromOperationResultCollection(IEnumerable<OperationResult> results)
        {
            var worst = ResultValue.Success;
            bool failed = false;
            bool passed = false;
            foreach (var result in results)
            {
                if (worst < result.Result)
                {
                    worst = result.Result;
                }
                // FailureSaveWorkDatabase and worse count as failed. For example, Success and
                // Failure give worst Failure with both flags set, hence PartialFailure; Warning
                // and AbortedWarning give AbortedWarning; an empty sequence gives Success.
                if (result.Result >= ResultValue.FailureSaveWorkDatabase)
                {
                    failed = true;
                }
                else
                {
                    passed = true;
                }
            }
            return failed && passed ? ResultValue.PartialFailure : worst;
        }
    }
}
