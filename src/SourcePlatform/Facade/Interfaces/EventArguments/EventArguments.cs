/*
 * Event argument types for facade operations and queues. Each type carries an index of generic
 * type from its base. Operation completion adds a result value, whether it was the last operation,
 * and any exception. Queue completion adds a result, an exception and the work database
 * collection. The queue-started arguments carry nothing.
 */
using System;
using Quest.Schema.Common.Facade.Interfaces.MultiTarget;

namespace Quest.Schema.Common.Facade.Interfaces.EventArguments
{
    public class OperationEventArgs<T> : EventArgs
    {
        /// <summary>
        /// IFacade declares every index-bearing event here with int as T.
        /// </summary>
        readonly T m_index;

        public OperationEventArgs(T index)
        {
            m_index = index;
        }

        public T Index
        {
            get { return m_index; }
        }
    }

    public sealed class OperationCompleteEventArgs<T> : OperationEventArgs<T>
    {
        readonly ResultValue m_result;

        readonly bool m_lastOperation;

        readonly Exception m_exception;

        public OperationCompleteEventArgs(T index, ResultValue result, bool lastOperation, Exception exception)
            : base(index)
        {
            m_result = result;
            m_lastOperation = lastOperation;
            m_exception = exception;
        }

        public ResultValue Result
        {
            get { return m_result; }
        }

        public bool LastOperation
        {
            get { return m_lastOperation; }
        }

        public Exception Exception
        {
            get { return m_exception; }
        }
    }

    /// <summary>
    /// Carries no data; a handler learns only that a queue began.
    /// </summary>
    public sealed class QueueStartedEventArgs : EventArgs
    {
    }

    public sealed class QueueCompletedEventArgs<T> : OperationEventArgs<T>
    {
        readonly ResultValue m_result;

        readonly Exception m_exception;

        /// <summary>
        /// RunQueueOfOperation returns this type too, so callers get the work databases, each with
        /// its recorded operation results.
        /// </summary>
        readonly WorkDatabasesCollection m_workDatabases;

        public QueueCompletedEventArgs(T index, ResultValue result, Exception exception, WorkDatabasesCollection workDatabases)
            : base(index)
        {
            m_result = result;
            m_exception = exception;
            m_workDatabases = workDatabases;
        }

        public ResultValue Result
        {
            get { return m_result; }
        }

        public Exception Exception
        {
            get { return m_exception; }
        }

        public WorkDatabasesCollection WorkDatabases
        {
            get { return m_workDatabases; }
        }
    }
}
