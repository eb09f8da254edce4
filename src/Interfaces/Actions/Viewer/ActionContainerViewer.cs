/*
 * Copies the actions of an action container into a fresh list, so callers get a collection of
 * their own.
 */
using Quest.Schema.Common.Interfaces.Actions.Records;
using Quest.Shared;

namespace Quest.Schema.Common.Interfaces.Actions.Viewer
{
    public sealed class ActionContainerViewer
    {
        readonly IActionContainer m_actions;

        /// <summary>
        /// The platform argument is not stored; only the container is kept.
        /// </summary>
        public ActionContainerViewer(ProviderPlatforms platform, IActionContainer actions)
        {
            m_actions = actions;
        }

        public ActionRecordCollection GetActions()
        {
            var result = new ActionRecordCollection();
            // A null container yields an empty collection, unlike MessageContainerViewer, which
            // returns null in that case.
            if (!ReferenceEquals(m_actions, null))
            {
                result.AddRange(m_actions);
            }
            return result;
        }
    }
}
