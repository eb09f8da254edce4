/*
 * Runs keyed actions in parallel and reports per-key events and overall progress.
 * ThreadPoolManager collects actions with AddProcess, and Run executes them with a bounded degree
 * of parallelism. Run records each thrown exception by key in a table that it shares across
 * workers under a lock. When the manager's callback is a ThreadPoolManagerCallBack, Run also
 * raises started and completed events for each key. The event argument classes carry the key, and
 * also a percent or an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Quest.Shared.Processing.Threading
{
    public sealed class MultiThreadingOptions
    {
        readonly int m_usingCountOfThreads;

        public MultiThreadingOptions(int usingCountOfThreads)
        {
            m_usingCountOfThreads = usingCountOfThreads;
        }

        public int UsingCountOfThreads
        {
            get { return m_usingCountOfThreads; }
        }
    }

    public class ThreadEventArgs<T> : EventArgs
    {
        readonly T m_key;

        public ThreadEventArgs(T key)
        {
            m_key = key;
        }

        public T Key
        {
            get { return m_key; }
        }
    }

    public sealed class MultiThreadingEventArgs<T, TValue> : ThreadEventArgs<T>
    {
        readonly TValue m_value;

        public MultiThreadingEventArgs(T key, TValue value)
            : base(key)
        {
            m_value = value;
        }

        public TValue Value
        {
            get { return m_value; }
        }
    }

    public sealed class ThreadCompleteEventArgs<T> : ThreadEventArgs<T>
    {
        readonly Exception m_exception;

        public ThreadCompleteEventArgs(T key, Exception exception)
            : base(key)
        {
            m_exception = exception;
        }

        public Exception Exception
        {
            get { return m_exception; }
        }
    }

    public sealed class ThreadPoolManagerCallBack<T> : ICallBack
    {
        readonly ICallBack m_parent;

        public ThreadPoolManagerCallBack(ICallBack parent)
        {
            m_parent = parent;
        }

        public event EventHandler<ThreadEventArgs<T>> ThreadStarted;
        public event EventHandler<MultiThreadingEventArgs<T, int>> ThreadPercentChange;
        public event EventHandler<ThreadCompleteEventArgs<T>> ThreadCompleted;

        public bool IsAborted
        {
            get { return m_parent.IsAborted; }
        }

        public void SetPercent(int percent)
        {
            m_parent.SetPercent(percent);
        }

        public void EndProcess()
        {
            m_parent.EndProcess();
        }

        internal void OnThreadStarted(T key)
        {
            Raise(ThreadStarted, new ThreadEventArgs<T>(key));
        }

        /// <summary>
        /// Raises 100 percent before the completed event for every key, whether or not the action
        /// threw.
        /// </summary>
        internal void OnThreadCompleted(T key, Exception exception)
        {
            Raise(ThreadPercentChange, new MultiThreadingEventArgs<T, int>(key, 100));
            Raise(ThreadCompleted, new ThreadCompleteEventArgs<T>(key, exception));
        }

        /// <summary>
        /// Because the delegate arrives as a parameter, the null check and the call see the same
        /// snapshot even if a subscriber leaves meanwhile. Handlers run synchronously on the worker
        /// thread, so they may be called from several threads at once.
        /// </summary>
        void Raise<TArgs>(EventHandler<TArgs> handler, TArgs e)
        {
            if (!ReferenceEquals(handler, null))
            {
                handler(this, e);
            }
        }
    }

    public sealed class ThreadPoolManager<T>
    {
        readonly ICallBack m_callback;

        readonly List<KeyValuePair<T, Action<ICallBack>>> m_processes;

        bool m_calcPercents;

        bool m_allowCancelation;

        Dictionary<T, Exception> m_exceptionTable;

        public ThreadPoolManager(int capacity, ICallBack callback)
        {
            m_processes = new List<KeyValuePair<T, Action<ICallBack>>>(capacity);
            m_callback = callback;
        }

        public bool CalcPercents
        {
            get { return m_calcPercents; }
            set { m_calcPercents = value; }
        }

        public bool AllowCancelation
        {
            get { return m_allowCancelation; }
            set { m_allowCancelation = value; }
        }

        public IDictionary<T, Exception> ExceptionTable
        {
            get { return m_exceptionTable; }
        }

        public void AddProcess(T key, Action<ICallBack> process)
        {
            m_processes.Add(new KeyValuePair<T, Action<ICallBack>>(key, process));
        }

        // The manager is the result: its ExceptionTable holds what each key threw.
        public ThreadPoolManager<T> Run(int threads)
        {
            // A new table on each run, so ExceptionTable reflects only the latest Run and is null
            // before the first one.
            m_exceptionTable = new Dictionary<T, Exception>();
            // Other callback types get no per-key events; they still receive abort checks and
            // overall percent when those are enabled.
            var events = m_callback as ThreadPoolManagerCallBack<T>;
            int done = 0;
            // Parallel.ForEach treats MaxDegreeOfParallelism -1 as unlimited and throws for 0.
            Parallel.ForEach(m_processes, new ParallelOptions { MaxDegreeOfParallelism = threads }, process =>
            {
                // IsAborted is read only when cancellation is allowed. A skipped action raises no
                // events and is not counted, so the overall percent then stays below 100.
                if (m_allowCancelation && m_callback.IsAborted)
                {
                    return;
                }
                Exception exception = null;
                if (!ReferenceEquals(events, null))
                {
                    events.OnThreadStarted(process.Key);
                }
                try
                {
                    // The action can poll IsAborted through this zero-share callback, but its
                    // percent reports are dropped.
                    process.Value(new ProcessCallBack(m_callback, 0, 0));
                }
                catch (Exception ex)
                {
                    exception = ex;
                    // Dictionary is not thread-safe, so failing workers add one at a time; Add
                    // throws if two failing actions share a key.
                    lock (m_exceptionTable)
                    {
                        m_exceptionTable.Add(process.Key, ex);
                    }
                }
                if (!ReferenceEquals(events, null))
                {
                    events.OnThreadCompleted(process.Key, exception);
                }
                // Interlocked keeps the finished count exact across workers; with 4 actions, the
                // third to finish reports 3 * 100 / 4 = 75.
                int count = Interlocked.Increment(ref done);
                if (m_calcPercents)
                {
                    m_callback.SetPercent(count * 100 / m_processes.Count);
                }
            });
            return this;
        }
    }
}
