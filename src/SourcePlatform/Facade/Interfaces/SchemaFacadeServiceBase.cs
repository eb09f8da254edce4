/*
 * Gives each new facade the operation map held by a thread-safe holder, which is built from
 * GenerateOperationMap, together with the platform and the threading options.
 */
using Quest.Schema.Common.Facade.Interfaces;
using Quest.Shared.Memorizing;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.Common.Facade
{
    public abstract class SchemaFacadeServiceBase : SchemaFacadeService
    {
        private readonly ThreadSafeObjectHolder<FacadeOperationMap> m_operationMap;

        protected SchemaFacadeServiceBase()
        {
            m_operationMap = new ThreadSafeObjectHolder<FacadeOperationMap>(GenerateOperationMap);
        }

        /// <summary>
        /// This is sealed, so subclasses shape their facades only through GenerateOperationMap.
        /// </summary>
        public override sealed IFacade CreateFacade(MultiThreadingOptions options)
        {
            return new Facade(Platform, options, m_operationMap.Value);
        }

        protected abstract FacadeOperationMap GenerateOperationMap();
    }
}
