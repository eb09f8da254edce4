/*
 * Routes each operation to the handler delegate registered for its operation info. Add wraps a
 * typed delegate in a generic runner and stores it under the info in one dictionary. The
 * non-generic base runner lets delegates with different argument types share that dictionary.
 * RunOperation looks up the runner by the operation's info and passes it the untyped arguments,
 * which the runner casts back to the delegate's argument type. A handler must be added before any
 * operation with its info is run.
 */
using System;
using System.Collections.Generic;
using Quest.Schema.Common.Facade.Interfaces;
using Quest.Schema.Common.Facade.Interfaces.Operations;
using Quest.Schema.Common.Facade.Interfaces.Operations.Base;
using Quest.Schema.Common.Interfaces.Base;
using Quest.Shared.Processing;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.Common.Facade
{
    public sealed class FacadeOperationMap
    {
        #region fields

        /// <summary>
        /// Keys compare by OperationInfo's own equality, so each distinct info holds at most one
        /// runner.
        /// </summary>
        private readonly Dictionary<OperationInfo<FacadeOperationInfoContent>, OperationRunner> m_map;

        #endregion

        #region constructor

        /// <summary>
        /// Capacity only presizes the dictionary, so more handlers can still be added; a negative
        /// value makes the Dictionary constructor throw.
        /// </summary>
        public FacadeOperationMap(int capacity)
        {
            m_map = new Dictionary<OperationInfo<FacadeOperationInfoContent>, OperationRunner>(capacity);
        }

        #endregion

        #region methods

        #region add

        public void Add<T>(OperationInfo<FacadeOperationInfoContent, T> info, FacadeOperationDelegate<T> operationMethod)
            where T : Arguments
        {
            if (ReferenceEquals(info, null))
                throw new ArgumentNullException("info");
            // The runner is built before insertion, so a null delegate throws without changing the
            // map; adding a second equal info throws ArgumentException from Dictionary.Add.
            m_map.Add(info, new OperationRunner<T>(operationMethod));
        }

        #endregion

        #region etc

        public void RunOperation(Operation operation, ICallBack callback, FacadeRunContext context)
        {
            if (ReferenceEquals(operation, null))
                throw new ArgumentNullException("operation");
            if (ReferenceEquals(callback, null))
                throw new ArgumentNullException("callback");
            if (ReferenceEquals(context, null))
                throw new ArgumentNullException("context");
            OperationRunner runner;
            // An info with no registered runner throws ApplicationException instead of doing
            // nothing.
            if (!m_map.TryGetValue(operation.Info, out runner))
                throw new ApplicationException("Operation not found");
            runner.RunOperation(callback, context, operation.Arguments);
        }

        #endregion

        #endregion

        #region nested type: OperationRunner

        private abstract class OperationRunner
        {
            protected OperationRunner()
            {
            }

            public abstract void RunOperation(ICallBack callback, FacadeRunContext context, Arguments arguments);
        }

        #endregion

        #region nested type: OperationRunner<T>

        private sealed class OperationRunner<T> : OperationRunner
            where T : Arguments
        {
            private readonly FacadeOperationDelegate<T> m_method;

            public OperationRunner(FacadeOperationDelegate<T> method)
            {
                if (ReferenceEquals(method, null))
                    throw new ArgumentNullException("method");
                m_method = method;
            }

            public override void RunOperation(ICallBack callback, FacadeRunContext context, Arguments arguments)
            {
                if (ReferenceEquals(context, null))
                    throw new ArgumentNullException("context");
                if (ReferenceEquals(arguments, null))
                    throw new ArgumentNullException("arguments");
                // The cast restores the type the delegate was added with; arguments of any other
                // type throw InvalidCastException.
                m_method(callback, context, (T) arguments);
            }
        }

        #endregion
    }
}
