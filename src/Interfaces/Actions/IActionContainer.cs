/*
 * Marks an enumerable sequence of action records with no other members. ActionContainerViewer
 * copies one into a list.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Actions.Records;

namespace Quest.Schema.Common.Interfaces.Actions
{
    public interface IActionContainer : IEnumerable<ActionRecord>
    {
    }
}
