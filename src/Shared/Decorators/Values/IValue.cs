/*
 * Read-only value wrapper. ConstantValue returns the value it was built with on every read, and
 * MessageArguments stores its arguments in this form.
 */
namespace Quest.Shared.Decorators.Values
{
    public interface IValue<T>
    {
        T Value { get; }
    }

    public sealed class ConstantValue<T> : IValue<T>
    {
        readonly T m_value;

        public ConstantValue(T value)
        {
            m_value = value;
        }

        public T Value
        {
            get { return m_value; }
        }
    }
}
