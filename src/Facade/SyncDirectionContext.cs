/*
 * Carries the OnionContainer that module runs and direct option writes go through, plus a rollback
 * script that any holder can read or replace.
 */
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Scripting;

namespace Quest.Schema.Common.Facade
{
    public sealed class SyncDirectionContext
    {
        readonly OnionContainer m_container;

        /// <summary>
        /// Null until assigned.
        /// </summary>
        ScriptTextStorage m_rollbackScript;

        public SyncDirectionContext(OnionContainer container)
        {
            m_container = container;
        }

        public OnionContainer Container {
            get { return m_container; }
        }

        public ScriptTextStorage RollbackScript {
            get { return m_rollbackScript; }
            set { m_rollbackScript = value; }
        }
    }
}
