/*
 * Defines a progress-and-abort callback contract and its implementations. CallBack stores a
 * percent and an abort flag, and MultiCallBack fans calls out to several callbacks. MultiProcess
 * splits a parent callback's 0 to 100 range among weighted steps: each NextProcess returns a
 * ProcessCallBack that scales its own 0 to 100 into its step's slice of the parent. Abort requests
 * travel the other way, because children read IsAborted from their parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quest.Shared.Processing
{
    public interface ICallBack
    {
        bool IsAborted { get; }

        void SetPercent(int percent);

        void EndProcess();
    }

    public class CallBack : ICallBack
    {
        /// <summary>
        /// Volatile so that an Abort made on one thread is seen by workers polling IsAborted on
        /// other threads.
        /// </summary>
        volatile bool m_isAborted;

        int m_percent;

        public bool IsAborted
        {
            get { return m_isAborted; }
        }

        public int Percent
        {
            get { return m_percent; }
        }

        public void Abort()
        {
            m_isAborted = true;
        }

        public void SetPercent(int percent)
        {
            m_percent = percent;
        }

        public void EndProcess()
        {
            m_percent = 100;
        }

        /// <summary>
        /// Swaps a null reference for a fresh CallBack so that callers can report progress without
        /// null checks; a non-null callback is left unchanged.
        /// </summary>
        public static void InitCallBack(ref ICallBack callback)
        {
            if (ReferenceEquals(callback, null))
            {
                callback = new CallBack();
            }
        }
    }

    public sealed class MultiCallBack : ICallBack
    {
        readonly ICallBack[] m_callbacks;

        public MultiCallBack(ICallBack[] callbacks)
        {
            m_callbacks = callbacks;
        }

        public bool IsAborted
        {
            // True as soon as any wrapped callback is aborted; an empty array gives false.
            get { return m_callbacks.Any(c => c.IsAborted); }
        }

        public void SetPercent(int percent)
        {
            Array.ForEach(m_callbacks, callback => callback.SetPercent(percent));
        }

        public void EndProcess()
        {
            Array.ForEach(m_callbacks, callback => callback.EndProcess());
        }
    }

    public enum MultiProcessTypes
    {
        Primary,
        ProcessesOnly
    }

    public sealed class MultiProcess
    {
        readonly ICallBack m_parent;

        List<int> m_weights = new List<int>();

        int m_next;

        public MultiProcess(MultiProcessTypes type, ICallBack parent)
        {
            CallBack.InitCallBack(ref parent);
            m_parent = parent;
        }

        /// <summary>
        /// Discards any weights already added, so call it before AddProcess or AddProcesses.
        /// </summary>
        public void InitProcessList(int capacity)
        {
            m_weights = new List<int>(capacity);
        }

        public void AddProcess(int weight)
        {
            m_weights.Add(weight);
        }

        public void AddProcesses(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                AddProcess(1);
            }
        }

        /// <summary>
        /// Hands out steps in call order, using the total weight at the time of the call. With
        /// weights 1, 1, 1 the total is 3, so the calls give start 0, 33 and 66, each with share
        /// 33. Integer division leaves the last step ending at 99, which EndProcess raises to 100.
        /// Calls past the last weight get share 0, and their progress is dropped.
        /// </summary>
        public ICallBack NextProcess()
        {
            int index = m_next++;
            if (index >= m_weights.Count)
            {
                return new ProcessCallBack(m_parent, 0, 0);
            }
            int total = m_weights.Sum();
            return new ProcessCallBack(m_parent, m_weights.Take(index).Sum() * 100 / total, m_weights[index] * 100 / total);
        }

        public void EndProcess()
        {
            m_parent.SetPercent(100);
        }
    }

    internal sealed class ProcessCallBack : ICallBack
    {
        readonly ICallBack m_parent;

        readonly int m_start;

        readonly int m_share;

        public ProcessCallBack(ICallBack parent, int start, int share)
        {
            m_parent = parent;
            m_start = start;
            m_share = share;
        }

        public bool IsAborted
        {
            get { return m_parent.IsAborted; }
        }

        public void SetPercent(int percent)
        {
            // A zero share forwards nothing. Otherwise, with start 50 and share 50, a child's 40
            // percent becomes 50 + 50 * 40 / 100 = 70 on the parent.
            if (m_share > 0)
            {
                m_parent.SetPercent(m_start + m_share * percent / 100);
            }
        }

        public void EndProcess()
        {
            SetPercent(100);
        }
    }

    public sealed class CallStackSaverException : Exception
    {
        /// <summary>
        /// Copies the inner exception's message; inner must be non-null because its Message is
        /// read.
        /// </summary>
        public CallStackSaverException(Exception inner)
            : base(inner.Message, inner)
        {
        }
    }
}
