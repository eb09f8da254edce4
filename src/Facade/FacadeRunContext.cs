/*
 * Ties a facade, its sync direction context and an abort-reporting callback into one run, and owns
 * the operation context built from the work databases and threading options. Modules are looked up
 * through the ModuleService in the facade's dependency injection container and run against the
 * sync context's OnionContainer. The RunModule overloads that take a ModuleInfo all lead to one
 * that applies options only when they are given, with OnlyReadOnly as the default apply mode.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Facade.Interfaces;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Scripting;
using Quest.Schema.Common.Modules;
using Quest.Schema.Common.OnionMechanism.Modules;
using Quest.Shared;
using Quest.Shared.Data;
using Quest.Shared.DependencyInjection;
using Quest.Shared.Processing;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.Common.Facade
{
    public sealed class FacadeRunContext
    {
        /// <summary>
        /// Only consulted for IsAborted; module runs use the callback passed to RunModule instead.
        /// </summary>
        readonly ICallBack m_callback;

        readonly SyncDirectionContext m_syncContext;

        readonly FacadeOperationContext m_operationContext;

        readonly Facade m_facade;

        internal FacadeRunContext(Facade facade, SyncDirectionContext syncContext, ICallBack callback, IDictionary<int, IScriptRunner> workDatabases, MultiThreadingOptions options)
        {
            if (ReferenceEquals(facade, null)) {
                throw new System.ArgumentNullException("facade");
            }

            if (ReferenceEquals(syncContext, null)) {
                throw new System.ArgumentNullException("syncContext");
            }

            if (ReferenceEquals(callback, null)) {
                throw new System.ArgumentNullException("callback");
            }

            m_syncContext = syncContext;
            m_facade = facade;
            m_callback = callback;
            // Created last because the FacadeOperationContext constructor reads Platform through
            // m_facade when work databases are given; options are null-checked there, not here.
            m_operationContext = new FacadeOperationContext(options, workDatabases, this);
        }

        public DependencyInjectionContainer DIContainer {
            get { return m_facade.DIContainer; }
        }

        public IFacade Facade {
            get { return m_facade; }
        }

        public SyncDirectionContext SyncContext {
            get { return m_syncContext; }
        }

        public OperationContext OperationContext {
            get { return m_operationContext; }
        }

        public bool IsAborted {
            get { return m_callback.IsAborted; }
        }

        public ProviderPlatforms Platform {
            get { return m_facade.Platform; }
        }

        public void DirectSet<T>(OptionInfo<T> option, T value)
        {
            // Writes the value for the facade's platform straight into the sync context's
            // container.
            SyncContext.Container.DirectSet(m_facade.Platform, option, value);
        }

        public Module GetModule(ModuleInfo module)
        {
            return DIContainer.Get<ModuleService>().GetModule(module);
        }

        public void RunModule(Module module, ICallBack callback)
        {
            // Runs an already resolved module as it is, without applying any options.
            module.Run(callback, this.SyncContext.Container);
        }

        public void RunModule(ModuleInfo module, ICallBack callback)
        {
            RunModule(module, callback, null);
        }

        public void RunModule(ModuleInfo module, ICallBack callback, OptionsStorage options)
        {
            RunModule(module, callback, options, ApplyConfig.OnlyReadOnly);
        }

        public void RunModule(ModuleInfo module, ICallBack callback, OptionsStorage options, ApplyConfig config)
        {
            var m = GetModule(module);

            // A null options storage leaves the module's current options untouched.
            if (!ReferenceEquals(options, null)) {
                m.Options.Apply(options, config);
            }

            m.Run(callback, SyncContext.Container);
        }

        internal void SetValidWorkDatabaseIndexes(List<int> validIndexes)
        {
            // Replacing the valid indexes also changes what LastOperationWorkDatabaseIndexes
            // returns while no last-operation list is set.
            m_operationContext.SetValidWorkDatabaseIndexes(validIndexes);
        }
    }
}
