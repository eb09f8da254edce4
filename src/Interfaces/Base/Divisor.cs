namespace Quest.Schema.Common.Interfaces.Base
{
    /// <summary>
    /// The dialect a model is written in; models of one dialect share one instance.
    /// </summary>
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
