/*
 * A named value carried by models and view managers; its name is fixed once constructed.
 */
namespace Quest.Schema.Common.Interfaces.Base
{
    public sealed class Divisor
    {
        readonly string m_name;

        public Divisor(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }
    }
}
