/*
 * Core model contracts: a single model exposes its Divisor and the messages produced while loading
 * it. SourceModelCollection maps integer keys to models, and SelectedObjectCollection lists object
 * paths made of search levels.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Base;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Tree.Search;

namespace Quest.Schema.Common.Interfaces.Model
{
    public interface ISingleModel
    {
        Divisor Divisor { get; }

        IEnumerable<Message> LoadMessages { get; }
    }

    public sealed class SourceModelCollection : Dictionary<int, ISingleModel>
    {
        public SourceModelCollection()
        {
        }

        /// <summary>
        /// Copies the given entries into a new dictionary, so later changes to the argument do not
        /// show here.
        /// </summary>
        public SourceModelCollection(IDictionary<int, ISingleModel> models)
            : base(models)
        {
        }
    }

    public sealed class SelectedObjectCollection : List<SearchLevels<string>>
    {
        public SelectedObjectCollection()
        {
        }

        /// <summary>
        /// Copies the references to the path lists; the paths themselves are shared with the
        /// argument.
        /// </summary>
        public SelectedObjectCollection(IEnumerable<SearchLevels<string>> objects)
            : base(objects)
        {
        }
    }
}
