/*
 * Declares the facade contract used to run schema operations. It raises events for each operation,
 * each queue and each parallel thread, all keyed by int. It exposes the platform, containers,
 * scripts and the current selection, and offers queries for messages, mappings and view managers.
 * Work runs through RunOperation or RunQueueOfOperation; an overload of each takes int-keyed
 * script runners for the target or work databases.
 */
using System;
using System.Collections.Generic;
using Quest.Schema.Common.Facade.Interfaces.EventArguments;
using Quest.Schema.Common.Facade.Interfaces.Operations.Base;
using Quest.Schema.Common.Interfaces.Actions.Records;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair.Single.Mapping;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Scripting;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Viewer;
using Quest.Shared;
using Quest.Shared.Data;
using Quest.Shared.DependencyInjection;
using Quest.Shared.Processing;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.Common.Facade.Interfaces
{
    public interface IFacade
    {
        event EventHandler<OperationEventArgs<int>> OperationStarted;
        event EventHandler<OperationCompleteEventArgs<int>> OperationCompleted;
        event EventHandler<QueueStartedEventArgs> QueueStarted;
        event EventHandler<QueueCompletedEventArgs<int>> QueueCompleted;
        /// <summary>
        /// These three events use the same argument types as the ThreadStarted, ThreadPercentChange
        /// and ThreadCompleted events of ThreadPoolManagerCallBack&lt;int&gt;.
        /// </summary>
        event EventHandler<ThreadEventArgs<int>> ThreadStarted;
        event EventHandler<MultiThreadingEventArgs<int, int>> ThreadPercentChange;
        event EventHandler<ThreadCompleteEventArgs<int>> ThreadCompleted;

        ProviderPlatforms Platform { get; }

        DependencyInjectionContainer DIContainer { get; }

        IScriptContainer<int> Script { get; }

        SelectedObjectCollection SelectedObjects { get; }

        ScriptTextStorage RollBackScript { get; }

        OnionContainer Container { get; }

        bool IsMutiTarget { get; }

        ActionRecordCollection GetActions();

        MessageRecordCollection<int> GetActionMessages();

        MessageRecordCollection<SearchLevels<string>> GetObjectMessages();

        MessageRecordCollection<ScriptPoint> GetActionMessagesWithScriptPoint();

        IDependObjectManager GetDependObjectManager(OptionsStorage options);

        IDictionary<MessageTypes, int> GetMessagesOverview();

        MappingTable<string> GetMappingTable();

        List<Message> GetModelLoadMessages(FacadeModel model);

        MessageRecordCollection<SearchLevels<string>> GetCompareMessages();

        ISingleModelViewManager GetSingleModelViewManager(FacadeModel model);

        ISinglePairModelViewManager GetPairModelViewManager(PairModelDDLScriptViews ddlScriptView);

        IMultiPairModelViewManager GetMultiPairModelViewManager();

        void RunOperation(ICallBack callback, Operation operation);

        void RunOperation(ICallBack callback, Operation operation, IDictionary<int, IScriptRunner> targetDatabases);

        /// <summary>
        /// Returns the same argument type that the QueueCompleted event carries, so a caller can
        /// read the queue's outcome without subscribing.
        /// </summary>
        QueueCompletedEventArgs<int> RunQueueOfOperation(ICallBack callback, IEnumerable<Operation> queue);

        QueueCompletedEventArgs<int> RunQueueOfOperation(ICallBack callback, IEnumerable<Operation> queue, IDictionary<int, IScriptRunner> workDatabases);
    }
}
