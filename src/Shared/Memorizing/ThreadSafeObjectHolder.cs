/*
 * Wraps a factory so that its value is built once, on first read, with thread-safe lazy
 * initialization.
 */
using System;

namespace Quest.Shared.Memorizing
{
    public sealed class ThreadSafeObjectHolder<T>
    {
        readonly Lazy<T> m_value;

        public ThreadSafeObjectHolder(Func<T> factory)
        {
            m_value = new Lazy<T>(factory, true);
        }

        public T Value
        {
            get { return m_value.Value; }
        }
    }
}
