using System.Collections.Generic;

namespace Quest.Schema.Common.Interfaces.Model.Pair.Single.Mapping
{
    /// <summary>
    /// Source name to target name.
    /// </summary>
    public sealed class MappingTable<T> : Dictionary<T, T>
    {
    }
}
