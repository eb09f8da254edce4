/*
 * Dictionary mapping a value of T to another value of the same type, with no added behaviour.
 */
using System.Collections.Generic;

namespace Quest.Schema.Common.Interfaces.Model.Pair.Single.Mapping
{
    public sealed class MappingTable<T> : Dictionary<T, T>
    {
    }
}
