/*
 * Contract pairing a source model with a target model, together with the messages recorded for
 * that pair.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Messaging;

namespace Quest.Schema.Common.Interfaces.Model.Pair.Single
{
    public interface ISinglePairModel
    {
        ISingleModel Source { get; }

        ISingleModel Target { get; }

        IList<Message> Messages { get; }
    }
}
