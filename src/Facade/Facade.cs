/*
 * Exposes the comparison state held in a sync-direction context's onion container (scripts,
 * actions, messages, models, mapping table) and builds viewer managers over it. It also runs
 * operations one after another. RunOperation wraps a single operation into a queue.
 * RunQueueOfOperation creates a progress process and a run context, then passes each operation
 * through OperationRun and OperationEnd. OperationEnd maps exceptions to result values through
 * GetResultFromException. The InWork flag blocks a second queue run while one is in progress. Most
 * getters read the container afresh on every call and return null when nothing is stored under
 * their key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Quest.Schema.Common.Facade.Interfaces;
using Quest.Schema.Common.Facade.Interfaces.EventArguments;
using Quest.Schema.Common.Facade.Interfaces.Exceptions;
using Quest.Schema.Common.Facade.Interfaces.MultiTarget;
using Quest.Schema.Common.Facade.Interfaces.Operations.Base;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Records;
using Quest.Schema.Common.Interfaces.Actions.Viewer;
using Quest.Schema.Common.Interfaces.Base;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Exceptions;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair.Multi;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.Model.Pair.Single.Mapping;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Scripting;
using Quest.Schema.Common.Interfaces.Sources;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Viewer;
using Quest.Shared;
using Quest.Shared.DependencyInjection;
using Quest.Shared.Processing;
using Quest.Shared.Processing.Threading;
using Quest.Shared.Decorators.Values;

namespace Quest.Schema.Common.Facade
{
    /// <summary>
    /// A facade between comparison and other objects.
    /// </summary>
    internal sealed class Facade: IFacadeDiagnostics, IFacade
    {

        public static void PreInitialize(Divisor divisor)
        { }

        /// <summary>
        /// Checks arguments before a queue is run. It throws ArgumentNullException for a null queue
        /// and ArgumentException for an empty one. If any operation in the queue is a
        /// multi-database operation, workDatabases must also be non-null and hold at least one
        /// entry.
        /// </summary>
        public static void CheckRunQueueOfOperationArgs(Queue<Operation> queue, IDictionary<int, Shared.Data.IScriptRunner> workDatabases)
        {
            if (ReferenceEquals(queue, null))
            {
                throw new ArgumentNullException("queue");
            }
            if (queue.Count == 0)
            {
                throw new ArgumentException("Can't work with empty queue", "queue");
            }
            var needMultiDatabaseRun = false;
            foreach (var operation in queue)
            {
                // The OR keeps the flag set once it becomes true, so the break fires at the first
                // multi-database operation. For [single, multi, single], the loop stops on the
                // second item.
                needMultiDatabaseRun |= operation.Info.Content.IsMultiDatabaseOperation;
                if (needMultiDatabaseRun)
                {
                    break;
                }
            }
            if (needMultiDatabaseRun)
            {
                // A null dictionary and an empty dictionary are treated the same: both fail for a
                // multi-database queue.
                var hasWorkDatabases = !ReferenceEquals(workDatabases, null) && workDatabases.Count != 0;
                if (!hasWorkDatabases)
                {
                    throw new ArgumentException("Can't be null or have no elements for this queue of operations.", "workDatabases");
                }
            }
        }

        #region Events

        /// <summary>
        /// Operation events carry the zero-based position of the operation in the queue being run.
        /// </summary>
        public event EventHandler<OperationEventArgs<int>> OperationStarted;
        public event EventHandler<OperationCompleteEventArgs<int>> OperationCompleted;

        public event EventHandler<QueueStartedEventArgs> QueueStarted;
        public event EventHandler<QueueCompletedEventArgs<int>> QueueCompleted;

        /// <summary>
        /// Thread events are relayed from the per-operation callback only while that operation
        /// runs.
        /// </summary>
        public event EventHandler<ThreadEventArgs<int>> ThreadStarted;
        public event EventHandler<MultiThreadingEventArgs<int, int>> ThreadPercentChange;
        public event EventHandler<ThreadCompleteEventArgs<int>> ThreadCompleted;

        #endregion

        #region Event fire members

        /// <summary>
        /// Raises QueueStarted with this facade as sender, and only when a handler is subscribed.
        /// The other raise helpers below follow the same pattern.
        /// </summary>
        private void OnQueueStarted(QueueStartedEventArgs e)
        {
            if (!ReferenceEquals(QueueStarted, null))
            {
                QueueStarted(this, e);
            }
        }

        private void OnQueueCompleted(QueueCompletedEventArgs<int> e)
        {
            if (!ReferenceEquals(QueueCompleted, null))
            {
                QueueCompleted(this, e);
            }
        }

        private void OnOperationStarting(OperationEventArgs<int> e)
        {
            if (!ReferenceEquals(OperationStarted, null))
            {
                OperationStarted(this, e);
            }
        }

        private void OnOperationCompleted(OperationCompleteEventArgs<int> e)
        {
            if (!ReferenceEquals(OperationCompleted, null))
            {
                OperationCompleted(this, e);
            }
        }

        /// <summary>
        /// The thread relays ignore the incoming sender and pass the facade instead, so subscribers
        /// never see the per-operation callback object.
        /// </summary>
        private void OnThreadCompleted(object sender, ThreadCompleteEventArgs<int> e)
        {
            if (!ReferenceEquals(ThreadCompleted, null))
            {
                ThreadCompleted(this, e);
            }
        }

        private void OnThreadPercentChange(object sender, MultiThreadingEventArgs<int, int> e)
        {
            if (!ReferenceEquals(ThreadPercentChange, null))
            {
                ThreadPercentChange(this, e);
            }
        }

        private void OnThreadStarted(object sender, ThreadEventArgs<int> e)
        {
            if (!ReferenceEquals(ThreadStarted, null))
            {
                ThreadStarted(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Options are required, but operationMap is stored as given; OperationRun later calls it
        /// for every operation. The context starts with an empty onion container, so every getter
        /// returns whatever is placed there after construction.
        /// </summary>
        public Facade(ProviderPlatforms platform, MultiThreadingOptions options, FacadeOperationMap operationMap)
        {
            if (ReferenceEquals(options, null))
            {
                throw new ArgumentNullException("options");
            }
            m_operationMap = operationMap;
            m_options = options;
            m_platform = platform;
            // Runs after m_platform is assigned, because Platform reads that field. If the order
            // were swapped, the container would be fetched for the enum's default value.
            m_diContainer = GlobalServices.GetContainer(Platform);
            m_context = new SyncDirectionContext(new OnionContainer());
        }

        #region IFacade Members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ProviderPlatforms m_platform; 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DependencyInjectionContainer m_diContainer;

        /// <summary>
        /// Platform provider.
        /// </summary>
        /// <value>The platform.</value>
        public ProviderPlatforms Platform
        {
            [DebuggerStepThrough]
            get { return m_platform; }
        }

        public DependencyInjectionContainer DIContainer
        {
            [DebuggerStepThrough]
            get { return m_diContainer; }
        }

        public IScriptContainer<int> Script
        {
            // Nothing is cached: each access reads the value stored under the ScriptContainer key
            // at that moment.
            get { return Context.Container.GetHigherValue<IScriptContainer<int>>(OnionInfos.ScriptContainer); }
        }

        public SelectedObjectCollection SelectedObjects
        {
            get { return Context.Container.GetHigherValue<SelectedObjectCollection>(OnionInfos.SelectedObjects); }
        }

        public ScriptTextStorage RollBackScript
        {
            get { return Context.RollbackScript; }
        }

        private readonly MultiThreadingOptions m_options;

        private readonly FacadeOperationMap m_operationMap;

        /// <summary>
        /// True while RunQueueOfOperation is executing. It guards against a re-entrant run and is
        /// checked by CheckWorking.
        /// </summary>
        private bool m_inWork;


        private bool InWork
        {
            [DebuggerStepThrough]
            get { return m_inWork; }
            [DebuggerStepThrough]
            set { m_inWork = value; }
        }

        private readonly SyncDirectionContext m_context;
        public SyncDirectionContext Context
        {
            [DebuggerStepThrough]
            get { return m_context; }
        }

      
        /// <summary>
        /// Creates a new viewer on every call over the action container currently stored for this
        /// platform.
        /// </summary>
        public ActionRecordCollection GetActions()
        {
            var actions = Context.Container.GetHigherValue<IActionContainer>(OnionInfos.Actions);
            var viewer = new ActionContainerViewer(Platform, actions);
            return viewer.GetActions();
        }

        public MessageRecordCollection<int> GetActionMessages()
        {
            var messageActions = Context.Container.GetHigherValue<IMessageContainer<int>>(OnionInfos.ActionMessages);
            var viewer = new MessageContainerViewer<int>(messageActions);
            return viewer.GetMessages();
        }

        public MessageRecordCollection<SearchLevels<string>> GetObjectMessages()
        {
            var messages = Context.Container.GetHigherValue<IMessageContainer<SearchLevels<string>>>(OnionInfos.ObjectMessages);
            var viewer = new MessageContainerViewer<SearchLevels<string>>(messages);
            // Substitutes an empty collection when the viewer yields null, so callers such as
            // GetCompareMessages can add to the result without checking.
            return viewer.GetMessages() ?? new MessageRecordCollection<SearchLevels<string>>();
        }

        /// <summary>
        /// Re-keys action messages from action identifiers to positions in the script text. It
        /// returns null if either the message container or the script container is missing.
        /// </summary>
        public MessageRecordCollection<ScriptPoint> GetActionMessagesWithScriptPoint()
        {
            var messageActions = Context.Container.GetHigherValue<IMessageContainer<int>>(OnionInfos.ActionMessages);
            var script = Context.Container.GetHigherValue<IScriptContainer<int>>(OnionInfos.ScriptContainer);
            if (ReferenceEquals(messageActions, null) || ReferenceEquals(script, null))
            {
                return null;
            }
            var container = new MessageContainer<ScriptPoint>();
            foreach (var pair in messageActions.KeyValuePairs)
            {
                // Builds a fresh MessageList per action and fills it item by item, so the new
                // container gets its own list rather than the source's value.
                var list = new MessageList();
                foreach (var message in pair.Value)
                {
                    list.Add(message);
                }
                // The action key is resolved to a location in the script, and that location's
                // offset is turned into a ScriptPoint. Actions are therefore grouped by where they
                // sit in the script.
                var location = script.GetLocation(pair.Key);
                var point    = script.Storage.GetPointByOffset(location.Offset);
                container.Add(point, list);
            }
            var factory = new MessageRecordFactory<ScriptPoint>();
            return factory.GetMessages(container);
        }

        /// <summary>
        /// Gets the dependency managers corresponding to the given options and for comparing schemas.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>
        /// Dependency managers corresponding to the given options and for comparing schemas.
        /// </returns>
        public IDependObjectManager GetDependObjectManager(OptionsStorage options)
        {
            // The pair model is passed to the service as read, which includes null when none is
            // stored.
            var model = Context.Container.GetHigherValue<ISinglePairModel>(OnionInfos.PairModel);
            return DIContainer.Get<SchemaFacadeService>().GetDependObjectManager(model, options);
        }

        #endregion


        /// <summary>
        /// Gets the container storing all collected infos.
        /// </summary>
        /// <value>The container.</value>
        public OnionContainer Container
        {
            get { return Context.Container; }
        }

        /// <summary>
        /// Counts action messages per type. Every MessageTypes value except None is seeded with 0,
        /// so each type appears in the result even when it has no messages. Because a SortedList is
        /// used, entries come out in the enum's order. A type seen three times maps to 3, and an
        /// unseen type maps to 0.
        /// </summary>
        public IDictionary<MessageTypes, int> GetMessagesOverview()
        {
            var overview = new SortedList<MessageTypes, int>();
            foreach (MessageTypes type in Enum.GetValues(typeof(MessageTypes)))
            {
                if (type != MessageTypes.None)
                {
                    overview.Add(type, 0);
                }
            }
            // With no action messages stored, the seeded all-zero overview is returned.
            var messages = Context.Container.GetHigherValue<IMessageContainer<int>>(OnionInfos.ActionMessages);
            if (!ReferenceEquals(messages, null))
            {
                foreach (var list in messages)
                {
                    foreach (var message in list)
                    {
                        overview[message.Info.Type] = overview[message.Info.Type] + 1;
                    }
                }
            }
            return overview;
        }

        /// <summary>
        /// Gets the map of equalent database types for comparing schemas.
        /// </summary>
        /// <value>The mapping table.</value>
        public MappingTable<string> GetMappingTable()
        {
            return Context.Container.GetHigherValue<MappingTable<string>>(OnionInfos.MappingTable);
        }

        /// <summary>
        /// Gets the load messages of setted model element.
        /// </summary>
        /// <param name="model">The model element.</param>
        /// <returns>Enumeration of messages for given model element.</returns>
        public List<Message> GetModelLoadMessages(FacadeModel model)
        {
            // Returns a new list each time, empty when the requested model is not loaded. Callers
            // such as GetCompareMessages can therefore append to it without touching the model's
            // own messages.
            var result = GetModel(model);
            return !ReferenceEquals(result, null) ? new List<Message>(result.LoadMessages) : new List<Message>();
        }

        /// <summary>
        /// Gets the compare messages.
        /// </summary>
        /// <returns>All setted compare messages.</returns>
        public MessageRecordCollection<SearchLevels<string>> GetCompareMessages()
        {
            // Collects load messages from the source and target models plus the pair model's
            // messages. It attaches each one to an object key and appends them to the object
            // messages from GetObjectMessages.
            var pairModel = Context.Container.GetHigherValue<ISinglePairModel>(OnionInfos.PairModel);

            var messages = GetModelLoadMessages(FacadeModel.Source) ?? new List<Message>();
            messages.AddRange(GetModelLoadMessages(FacadeModel.Target));
            if (!ReferenceEquals(pairModel, null))
            {
                messages.AddRange(pairModel.Messages);
            }

            var objectMessages = GetObjectMessages();

            // One shared placeholder key, created with 1, is used for every message that has no
            // Obj argument.
            var unexpected = new SearchLevels<string>(1);

            foreach (var message in messages)
            {
                var obj = unexpected;
                IValue<SearchLevels<string>> value;
                // When the message names its object through the Obj argument, the record is keyed
                // by that object instead of the placeholder.
                if (message.Arguments.TryGetArgument(CommonMsgArguments.Obj, out value))
                {
                    obj = value.Value.ToStrongTyped();
                }
                objectMessages.Add(new MessageRecord<SearchLevels<string>>(obj, message));
            }
            return objectMessages;
        }

        /// <summary>
        /// Gets the single model view manager.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>The single model view manager.</returns>
        public ISingleModelViewManager GetSingleModelViewManager(FacadeModel model)
        {
            // Returns null when the chosen model slot is empty. Otherwise the manager uses the
            // viewer service's default model template.
            var input  = GetModel(model);
            if (!ReferenceEquals(input, null))
            {
                return new SingleModelViewManager(input, Platform) {Template = DIContainer.Get<SchemaViewerService>().DefaultTemplates.Model};
            }
            return null;
        }

        /// <summary>
        /// Gets the single pair model view manager.
        /// </summary>
        /// <param name="ddlScriptView">The DDL script view.</param>
        /// <returns>The single pair model view manager.</returns>
        public ISinglePairModelViewManager GetPairModelViewManager(PairModelDDLScriptViews ddlScriptView)
        {
            var input = Context.Container.GetHigherValue<ISinglePairModel>(OnionInfos.PairModel);
            if (!ReferenceEquals(input, null))
            {
                // Only the Source DDL script view receives a divisor, taken from the target model.
                // Every other view gets null.
                var divisor = ddlScriptView == PairModelDDLScriptViews.Source ? input.Target.Divisor : null;
                return new SinglePairModelViewManager(input, Platform, divisor) { Template = DIContainer.Get<SchemaViewerService>().DefaultTemplates.PairModel };
            }
            return null;
        }

        /// <summary>
        /// True exactly when a multi pair model is stored in the container.
        /// </summary>
        public bool IsMutiTarget
        {
            get
            {
                var model = Context.Container.GetHigherValue<IMultiPairModel>(OnionInfos.MultiPairModel);
                return !ReferenceEquals(model, null);
            }
        }

        public IMultiPairModelViewManager GetMultiPairModelViewManager()
        {
            var input = Context.Container.GetHigherValue<IMultiPairModel>(OnionInfos.MultiPairModel);
            if (!ReferenceEquals(input, null))
            {
                // The multi pair manager always gets a null divisor and the default pair-model
                // template.
                return new MultiPairModelViewManager(input, Platform, null) { Template = DIContainer.Get<SchemaViewerService>().DefaultTemplates.PairModel };
            }
            return null;
        }

        /// <summary>
        /// Runs the operation.
        /// </summary>
        /// <param name="callback">The call back.</param>
        /// <param name="operation">The operation.</param>
        public void RunOperation(ICallBack callback, Operation operation)
        {
            // Wraps one operation in a one-element queue and drops the completion result. A null
            // workDatabases lets RunQueueOfOperation derive the databases from the sources when
            // needed.
            var queue = new Queue<Operation>(1);
            queue.Enqueue(operation);
            RunQueueOfOperation(callback, queue, null);
        }

        public void RunOperation(ICallBack callback, Operation operation, IDictionary<int, Shared.Data.IScriptRunner> targetDatabases)
        {
            var queue = new Queue<Operation>(1);
            queue.Enqueue(operation);
            RunQueueOfOperation(callback, queue, targetDatabases);
        }

        public QueueCompletedEventArgs<int> RunQueueOfOperation(ICallBack callback, IEnumerable<Operation> queue)
        {
            return RunQueueOfOperation(callback, queue, null);
        }

        /// <summary>
        /// Runs the operations in order and returns the completion arguments that were also raised
        /// through QueueCompleted. The overall result is the largest ResultValue among the
        /// completed operations. The loop stops after the first operation that pushes this result
        /// outside Success, Warning and PartialFailure.
        /// </summary>
        public QueueCompletedEventArgs<int> RunQueueOfOperation(ICallBack callback, IEnumerable<Operation> queue, IDictionary<int, Shared.Data.IScriptRunner> workDatabases)
        {
            if (InWork)
            {
                // This throw comes before the try, so the finally block does not clear the flag
                // owned by the run already in progress.
                throw new ApplicationException("Can't run queue of operations. Facade is already running");
            }
            InWork = true;
            try
            {
                // The queue is materialised once, so it is enumerated a single time and its count
                // is known for progress setup.
                var ops = queue.ToList();
                OnQueueStarted(new QueueStartedEventArgs());
                var operationsCount = ops.Count;
                var process = new MultiProcess(MultiProcessTypes.Primary, callback);
                // The progress process is sized to the number of operations, and each operation
                // adds its own weight. Heavier operations therefore take a larger share of the
                // overall progress.
                process.InitProcessList(operationsCount);
                foreach (var operation in ops)
                {
                    process.AddProcess(operation.ProcessWeight);
                }

                ResultValue result = ResultValue.Success;
                Exception exception = null;

                // Starts at -1 and is incremented at the top of the loop, so the first operation
                // gets index 0. If the queue is empty, QueueCompleted reports -1.
                var index = -1;
                // When no work databases are given and some operation needs several, a
                // single-entry dictionary is derived from the stored sources. It is keyed by the
                // target slot number and holds the target connection.
                if (ReferenceEquals(workDatabases, null))
                {
                    var needMultiDatabaseRun = false;
                    foreach (var operation in ops)
                    {
                        if (operation.Info.Content.IsMultiDatabaseOperation)
                        {
                            needMultiDatabaseRun = true;
                            break;
                        }
                    }
                    if (needMultiDatabaseRun)
                    {
                        var sources = m_context.Container.GetHigherValue<SourceInfoCollection>(OnionInfos.Sources);
                        // Derivation needs stored sources, a target, and a target of the
                        // Connection type. Any other combination throws.
                        if (!(ReferenceEquals(sources, null) || ReferenceEquals(sources.Target, null) || sources.Target.Type != SourceInfoTypes.Connection))
                        {
                            workDatabases = new Dictionary<int, Shared.Data.IScriptRunner>(1);
                            workDatabases.Add(sources.TargetSlotNumber.Value, sources.Target.Conn);
                        }
                        else
                        {
                            throw new ApplicationException("Can't define work databases.");
                        }
                    }
                }
                // The run context always receives a callback, because a new CallBack is created
                // when none is given.
                var context = new FacadeRunContext(this, Context, callback ?? new CallBack(), workDatabases, m_options);
                var lastOperation = false;
                foreach (var operation in ops)
                {
                    index++;
                    // Each operation gets its own callback over the next sub-process. Its thread
                    // events are wired to the facade's relays here and unwired once the operation
                    // has ended.
                    var currentCall = new ThreadPoolManagerCallBack<int>(process.NextProcess());
                    OnOperationStarting(new OperationEventArgs<int>(index));
                    currentCall.ThreadStarted += OnThreadStarted;

                    currentCall.ThreadPercentChange += OnThreadPercentChange;
                    currentCall.ThreadCompleted += OnThreadCompleted;

                    // OperationRun returns the exception instead of throwing it. OperationEnd then
                    // turns it into a result and may replace it with another exception. The
                    // exception passed on to QueueCompleted belongs to the last operation run.
                    exception = OperationRun(operation, currentCall, context);
                    ResultValue operationResult;
                    OperationEnd(index, exception, context, out operationResult, out exception);

                    currentCall.ThreadStarted -= OnThreadStarted;
                    currentCall.ThreadPercentChange -= OnThreadPercentChange;
                    currentCall.ThreadCompleted -= OnThreadCompleted;
                    // Only the final queue position sets this flag. If the loop stops early, no
                    // OperationCompleted event reports it as true.
                    lastOperation = index == operationsCount - 1;
                    OnOperationCompleted(new OperationCompleteEventArgs<int>(index, operationResult, lastOperation, exception));

                    // Takes the maximum by the enum's numeric order. Once the aggregate reaches a
                    // stopping value it cannot drop back, so the check below ends the loop.
                    if (result < operationResult)
                    {
                        result = operationResult;
                    }
                    process.NextProcess();
                    // For example, a Failure or AbortedWarning from the second of five operations
                    // skips the remaining three.
                    if (result != ResultValue.Success && result != ResultValue.Warning && result != ResultValue.PartialFailure)
                    {
                        break;
                    }
                }
                process.EndProcess();
                // The work databases are read from the run context, so they include any derived
                // above.
                var args = new QueueCompletedEventArgs<int>(index, result, exception, context.OperationContext.WorkDatabases);
                OnQueueCompleted(args);
                return args;
            }
            finally
            {
                // Clears the flag even when an operation or event handler throws, so the facade
                // can run again.
                InWork = false;
            }
        }

        /// <summary>
        /// Maps the logical model to its slot: Source and Target use the slot numbers from the
        /// stored sources, and Result uses slot 0. It needs both the sources and the model
        /// collection to be present in the container.
        /// </summary>
        private ISingleModel GetModel(FacadeModel model)
        {
            var sources        = Context.Container.GetHigherValue<SourceInfoCollection>(OnionInfos.Sources);
            var modelStorage   = Context.Container.GetHigherValue<SourceModelCollection>(OnionInfos.Models);
            ISingleModel result;
            switch (model)
            {
                case FacadeModel.Source:
                    // TryGetValue leaves result null when the slot holds no model. Callers treat
                    // that as "model not loaded".
                    modelStorage.TryGetValue(sources.SourceSlotNumber.Value, out result);
                    break;
                case FacadeModel.Target:
                    modelStorage.TryGetValue(sources.TargetSlotNumber.Value, out result);
                    break;
                case FacadeModel.Result:
                    modelStorage.TryGetValue(0, out result);
                    break;
                default:
                    throw new ApplicationException("Wrong logical branch");    
            }
            return result;
        }

        /// <summary>
        /// Throws while a queue is running, to keep the facade unchanged during a run.
        /// </summary>
        private void CheckWorking()
        {
            if (InWork)
            {
                throw new ApplicationException("Can't change facade during running.");
            }
        }

        /// <summary>
        /// Runs one operation through the operation map, returns null on success and the caught
        /// exception on failure. EndProcess in the finally block closes the operation's progress in
        /// both cases.
        /// </summary>
        private Exception OperationRun(Operation operation, ICallBack callback, FacadeRunContext context)
        {
            CallBack.InitCallBack(ref callback);
            try
            {
                m_operationMap.RunOperation(operation, callback, context);
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
            finally
            {
                callback.EndProcess();
            }
        }

        /// <summary>
        /// Turns the raw exception of one operation into a result and the exception to report. Any
        /// exception raised while doing so, including the ones thrown on purpose below, is caught
        /// at the end and reported as Failure.
        /// </summary>
        private static void OperationEnd(int operationIndex, Exception exc, FacadeRunContext context, out ResultValue result, out Exception exception)
        {
            result = ResultValue.Success;
            exception = null;
            try
            {
                // A multi-database run with no valid work databases left counts as a failure for
                // this operation.
                if (context.OperationContext.RunMode == RunModes.MultiDatabaseRun && context.OperationContext.ValidWorkDatabaseIndexes.Count == 0)
                {
                    throw new ApplicationException("Invalid end operation parameters for multiDatabase run mode.");
                }
                // An abort sets AbortedWarning as the base result. A single-database exception
                // overrides it with Failure, and in a multi-database run with an exception it is
                // replaced by the per-database aggregate.
                if (context.IsAborted)
                {
                    result = ResultValue.AbortedWarning;
                }

                switch (context.OperationContext.RunMode)
                {
                    case RunModes.SingleDatabaseRun:
                        if (!ReferenceEquals(exc, null))
                        {
                            result = ResultValue.Failure;
                            exception = exc;
                        }
                        break;
                    case RunModes.MultiDatabaseRun:
                        {
                            if (!ReferenceEquals(exc, null))
                            {
                                // A multi-database run expects a FacadeMultiException<int> that
                                // maps database indexes to exceptions. Any other exception is
                                // logged and rethrown wrapped, and the outer catch turns that into
                                // Failure.
                                var facadeException = exc as FacadeMultiException<int>;
                                if (ReferenceEquals(facadeException, null))
                                {
                                    Shared.Logger.LogEngine.Instance.WriteEvent("Facade", EventLogEntryType.Error,
                                        "Unexpected multi target exception", exc);
                                    throw new Shared.Processing.CallStackSaverException(exc);
                                }
                                foreach (var dbIndex in context.OperationContext.LastOperationWorkDatabaseIndexes)
                                {
                                    var workDatabase = context.OperationContext.WorkDatabases[dbIndex];
                                    // Each database starts from the base result, which is Success
                                    // or AbortedWarning. A database with no entry in the exception
                                    // map keeps that base result.
                                    var operationResult = result;
                                    Exception databaseException;
                                    if (facadeException.Exceptions.TryGetValue(dbIndex, out databaseException))
                                    {
                                        if (databaseException is MultiException)
                                        {
                                            // Scans the inner exceptions and stops at the first
                                            // one that is not a warning. For [warning,
                                            // ErrorException wrapping RunScriptException, other],
                                            // the result is FailureSaveWorkDatabase. If every
                                            // inner exception is a warning, the result stays
                                            // Warning.
                                            foreach (var dbEx in ((MultiException)databaseException).Exceptions)
                                            {
                                                operationResult = GetResultFromException(dbEx);
                                                if (operationResult != ResultValue.Warning)
                                                {
                                                    break;
                                                }   
                                            }
                                        }
                                        else
                                        {
                                            operationResult = GetResultFromException(databaseException);
                                        }
                                    }
                                    // databaseException is null here when the map had no entry for
                                    // this index, so the stored record carries no exception.
                                    workDatabase.AddOperationResult(new OperationResult(operationIndex, operationResult, DateTime.Now, databaseException));
                                }
                                var workDatabaseResult = new List<OperationResult>(context.OperationContext.LastOperationWorkDatabaseIndexes.Count);
                                // Starts from every database used by this operation and drops
                                // those that are no longer valid after recording. Removal matches
                                // on workDatabase.Id, so it only takes effect when that Id equals
                                // the stored index.
                                var validDatabaseIndexes = new List<int>(context.OperationContext.LastOperationWorkDatabaseIndexes);
                                foreach (var dbIndex in context.OperationContext.LastOperationWorkDatabaseIndexes)
                                {
                                    var workDatabase = context.OperationContext.WorkDatabases[dbIndex];
                                    workDatabaseResult.Add(workDatabase.LastOperationResult);
                                    if (!workDatabase.IsValidForOperation)
                                    {
                                        validDatabaseIndexes.Remove(workDatabase.Id);
                                    }
                                }
                                context.SetValidWorkDatabaseIndexes(validDatabaseIndexes);
                                // The operation's overall result is computed from the last
                                // recorded result of each database it ran on.
                                result = OperationResult.GetResultFromOperationResultCollection(workDatabaseResult);
                            }
                            else
                            {
                                // With no exception, every database used by the operation records
                                // the base result, which is Success or AbortedWarning.
                                foreach (var dbIndex in context.OperationContext.LastOperationWorkDatabaseIndexes)
                                {
                                    var workDatabase = context.OperationContext.WorkDatabases[dbIndex];
                                    workDatabase.AddOperationResult(new OperationResult(operationIndex, result, DateTime.Now, exc));
                                }
                            }
                            // Clears the per-operation database list in both branches, so the next
                            // operation starts without the previous operation's list.
                            context.OperationContext.SetLastOperationWorkDatabaseIndexes(null);
                        }
                        break;
                    default:
                        throw new ApplicationException("Wrong logical branch.");
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                result = ResultValue.Failure;
            }
        }

        /// <summary>
        /// Classifies one database exception: WarningException gives Warning, an ErrorException
        /// wrapping a RunScriptException gives FailureSaveWorkDatabase, and anything else gives
        /// Failure.
        /// </summary>
        private static ResultValue GetResultFromException(Exception ex)
        {
            if (ex is WarningException)
            {
                return ResultValue.Warning;
            }
            if (ex is ErrorException && ex.InnerException is RunScriptException)
            {
                return ResultValue.FailureSaveWorkDatabase;
            }
            return ResultValue.Failure;
        }
    }
}
