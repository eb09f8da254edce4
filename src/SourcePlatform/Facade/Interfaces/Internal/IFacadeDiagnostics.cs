/*
 * Extends IFacade with a read-only Context property of type SyncDirectionContext.
 */
using Quest.Schema.Common.Facade.Interfaces;

namespace Quest.Schema.Common.Facade
{
    public interface IFacadeDiagnostics : IFacade
    {
        SyncDirectionContext Context { get; }
    }
}
