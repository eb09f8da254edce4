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
            var handler = ThreadStarted;
            if (!ReferenceEquals(handler, null))
            {
                handler(this, new ThreadEventArgs<T>(key));
            }
        }

        internal void OnThreadPercentChange(T key, int percent)
        {
            var handler = ThreadPercentChange;
            if (!ReferenceEquals(handler, null))
            {
                handler(this, new MultiThreadingEventArgs<T, int>(key, percent));
            }
        }

        internal void OnThreadCompleted(T key, Exception exception)
        {
            var handler = ThreadCompleted;
            if (!ReferenceEquals(handler, null))
            {
                handler(this, new ThreadCompleteEventArgs<T>(key, exception));
            }
        }
    }

    public sealed class ThreadPoolManagerResult<T>
    {
        readonly IDictionary<T, Exception> m_exceptionTable;

        public ThreadPoolManagerResult(IDictionary<T, Exception> exceptionTable)
        {
            m_exceptionTable = exceptionTable;
        }

        public IDictionary<T, Exception> ExceptionTable
        {
            get { return m_exceptionTable; }
        }
    }

    /// <summary>
    /// Runs keyed processes at most a given count at once and collects what each one threw.
    /// </summary>
    public sealed class ThreadPoolManager<T>
    {
        readonly ICallBack m_callback;

        readonly List<KeyValuePair<T, Action<ICallBack>>> m_processes;

        bool m_calcPercents;

        bool m_allowCancelation;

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

        public void AddProcess(T key, Action<ICallBack> process)
        {
            m_processes.Add(new KeyValuePair<T, Action<ICallBack>>(key, process));
        }

        public ThreadPoolManagerResult<T> Run(int threads)
        {
            var exceptions = new Dictionary<T, Exception>();
            var events = m_callback as ThreadPoolManagerCallBack<T>;
            int done = 0;
            Parallel.ForEach(m_processes, new ParallelOptions { MaxDegreeOfParallelism = threads }, process =>
            {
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
                    process.Value(new ProcessCallBack(m_callback, events, process.Key));
                }
                catch (Exception ex)
                {
                    exception = ex;
                    lock (exceptions)
                    {
                        exceptions.Add(process.Key, ex);
                    }
                }
                if (!ReferenceEquals(events, null))
                {
                    events.OnThreadCompleted(process.Key, exception);
                }
                int count = Interlocked.Increment(ref done);
                if (m_calcPercents)
                {
                    m_callback.SetPercent(count * 100 / m_processes.Count);
                }
            });
            return new ThreadPoolManagerResult<T>(exceptions);
        }

        sealed class ProcessCallBack : ICallBack
        {
            readonly ICallBack m_parent;

            readonly ThreadPoolManagerCallBack<T> m_events;

            readonly T m_key;

            public ProcessCallBack(ICallBack parent, ThreadPoolManagerCallBack<T> events, T key)
            {
                m_parent = parent;
                m_events = events;
                m_key = key;
            }

            public bool IsAborted
            {
                get { return m_parent.IsAborted; }
            }

            public void SetPercent(int percent)
            {
                if (!ReferenceEquals(m_events, null))
                {
                    m_events.OnThreadPercentChange(m_key, percent);
                }
            }

            public void EndProcess()
            {
                SetPercent(100);
            }
        }
    }
}
