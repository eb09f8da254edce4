/*
 * Defines the handler shape that every facade operation is called through.
 */
using Quest.Schema.Common.Facade.Interfaces.Operations.Base;
using Quest.Shared.Processing;

namespace Quest.Schema.Common.Facade
{
    public delegate void FacadeOperationDelegate<T>(ICallBack callback, FacadeRunContext context, T arguments);
}
