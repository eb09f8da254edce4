/*
 * Contract for a model made of several source and target pair models, exposed as a list.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;

namespace Quest.Schema.Common.Interfaces.Model.Pair.Multi
{
    public interface IMultiPairModel
    {
        IList<ISinglePairModel> Pairs { get; }
    }
}
