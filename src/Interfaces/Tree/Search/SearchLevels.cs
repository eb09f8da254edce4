using System.Collections.Generic;
using System.Linq;

namespace Quest.Schema.Common.Interfaces.Tree.Search
{
    /// <summary>
    /// The path of an object in the schema tree, equal to any path of the same levels.
    /// </summary>
    public sealed class SearchLevels<T> : List<T>
    {
        public SearchLevels(int capacity)
            : base(capacity)
        {
        }

        public SearchLevels(IEnumerable<T> levels)
            : base(levels)
        {
        }

        public SearchLevels<T> ToStrongTyped()
        {
            return new SearchLevels<T>(this);
        }

        public override bool Equals(object obj)
        {
            var other = obj as SearchLevels<T>;
            return !ReferenceEquals(other, null) && this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var level in this)
            {
                hash = hash * 31 + EqualityComparer<T>.Default.GetHashCode(level);
            }
            return hash;
        }
    }
}
