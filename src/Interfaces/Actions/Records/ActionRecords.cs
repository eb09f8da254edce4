/*
 * Records a single Create or Drop action on an object, identified by its path of search levels,
 * with a plain list type to hold such records.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Tree.Search;

namespace Quest.Schema.Common.Interfaces.Actions.Records
{
    public enum ActionTypes
    {
        Create,
        Drop
    }

    /// <summary>
    /// All fields are set once in the constructor. The object path is kept by reference, so later
    /// changes to that list show through Object.
    /// </summary>
    public class ActionRecord
    {
        readonly int m_id;

        readonly ActionTypes m_type;

        readonly SearchLevels<string> m_object;

        public ActionRecord(int id, ActionTypes type, SearchLevels<string> obj)
        {
            m_id = id;
            m_type = type;
            m_object = obj;
        }

        public int Id
        {
            get { return m_id; }
        }

        public ActionTypes Type
        {
            get { return m_type; }
        }

        public SearchLevels<string> Object
        {
            get { return m_object; }
        }
    }

    /// <summary>
    /// Adds nothing to List; it exists so action lists have their own type.
    /// </summary>
    public sealed class ActionRecordCollection : List<ActionRecord>
    {
    }
}
