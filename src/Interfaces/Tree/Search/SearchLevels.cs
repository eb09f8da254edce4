/*
 * A list of levels forming a path to an object, compared by content so it can serve as a
 * dictionary or set key.
 */
using System.Collections.Generic;
using System.Linq;

namespace Quest.Schema.Common.Interfaces.Tree.Search
{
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
            // Returns a new list with the same elements, so changing the copy leaves this path
            // unchanged.
            return new SearchLevels<T>(this);
        }

        public override bool Equals(object obj)
        {
            var other = obj as SearchLevels<T>;
            // Equal only to another SearchLevels of the same element type holding the same
            // elements in the same order. A plain list with the same contents is not equal.
            return !ReferenceEquals(other, null) && this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            // For levels ["a", "b"], the hash is (0 * 31 + hash("a")) * 31 + hash("b"), wrapping
            // on overflow. A null level throws, and changing the list after it is used as a key
            // changes its hash.
            return this.Aggregate(0, (hash, level) => hash * 31 + level.GetHashCode());
        }
    }
}
