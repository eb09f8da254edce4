/*
 * Runs the schema library end to end on the SQLite platform, which the static constructor
 * registers once for the class. Most tests build a facade, load a script file as the source and a
 * temporary database as the target, then run queues of operations such as compare, sync script,
 * deploy, rollback, backup, mapping and dependency search. Helpers write script text to temporary
 * files and open runners on temporary paths, and RunOn numbers the databases it is given as work
 * databases from 1. The expected scripts follow from the SQLite model: drops come first, then
 * creates with tables before views before indexes. A few tests instead check the onion container,
 * options storage and the thread pool manager directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quest.Schema.Common.Facade.Interfaces;
using Quest.Schema.Common.Facade.Interfaces.EventArguments;
using Quest.Schema.Common.Facade.Interfaces.MultiTarget;
using Quest.Schema.Common.Facade.Interfaces.Operations;
using Quest.Schema.Common.Facade.Interfaces.Operations.Base;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Scripting;
using Quest.Schema.Common.Interfaces.Sources;
using Quest.Schema.Common.OnionMechanism;
using Quest.Schema.Common.OnionMechanism.Layers;
using Quest.Schema.SQLite;
using Quest.Shared;
using Quest.Shared.Data;
using Quest.Shared.DependencyInjection;
using Quest.Shared.Processing;
using Quest.Shared.Processing.Threading;
using Xunit;
using static Quest.Schema.Common.Facade.Interfaces.Operations.Base.CommonOperations;

namespace Quest.Schema.Tests
{
    public class JobTests
    {
        const ProviderPlatforms SQLite = ProviderPlatforms.SQLite;

        /// <summary>
        /// Target and Source share the same dept. Source adds project and its index ix_title and
        /// changes the view names to select id as well, while old_log is only in Target.
        /// </summary>
        const string Target = "CREATE TABLE dept (id INTEGER, name TEXT);\nCREATE TABLE old_log (id INTEGER);\nCREATE VIEW names AS SELECT name FROM dept;";

        const string Source = "CREATE TABLE dept (id INTEGER, name TEXT);\nCREATE TABLE project (id INTEGER, title TEXT);\nCREATE INDEX ix_title ON project(title);\nCREATE VIEW names AS SELECT id, name FROM dept;";

        /// <summary>
        /// Traced through the sync step, drops come first: the changed view names, then the
        /// target-only old_log. Creates follow with tables before views before indexes, so project,
        /// names and ix_title are made in that order, and the view comes ahead of the index even
        /// though Source lists it last.
        /// </summary>
        const string SyncScript = "DROP VIEW IF EXISTS \"names\";\nDROP TABLE IF EXISTS \"old_log\";\nCREATE TABLE project (id INTEGER, title TEXT);\nCREATE VIEW names AS SELECT id, name FROM dept;\nCREATE INDEX ix_title ON project(title);\n";

        /// <summary>
        /// Runs once for the class, so every test finds the SQLite services in the global
        /// container.
        /// </summary>
        static JobTests()
        {
            SQLitePlatform.Register();
        }

        static IFacade CreateFacade()
        {
            return GlobalServices.GetContainer(SQLite).Get<SchemaFacadeService>().CreateFacade(new MultiThreadingOptions(2));
        }

        static string ScriptFile(string text)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Opens a fresh temporary database file unless a path is given and runs the whole script
        /// on it. The runner stays open so it can serve as a target or work database.
        /// </summary>
        static SQLiteScriptRunner Database(string script, string path = null)
        {
            var database = new SQLiteScriptRunner(path ?? Path.GetTempFileName());
            database.Execute(script);
            return database;
        }

        static IEnumerable<string> Schema(SQLiteScriptRunner database)
        {
            // Sorted by text, so a comparison ignores the order in which objects were created, for
            // example after a drop and re-create.
            return database.ReadSchema().Select(o => o.Sql).OrderBy(sql => sql);
        }

        static IEnumerable<string> Names(IEnumerable<IEnumerable<string>> objects)
        {
            // Joins each key's levels with a space, so the key (table, project) reads "table
            // project".
            return objects.Select(o => string.Join(" ", o));
        }

        static Operation Load(string scriptFile, SQLiteScriptRunner target)
        {
            var sources = new SourceInfoCollection();
            sources.AddSource(new SourceInfo(scriptFile));
            sources.AddTarget(new SourceInfo(target));
            return new Operation(LoadSources, new SourcesArguments(SQLite, sources));
        }

        static Operation Compare()
        {
            return new Operation(CommonOperations.Compare, new CompareArguments(SQLite));
        }

        static QueueCompletedEventArgs<int> Run(IFacade facade, params Operation[] queue)
        {
            return facade.RunQueueOfOperation(null, queue);
        }

        static QueueCompletedEventArgs<int> RunOn(IFacade facade, Operation operation, params IScriptRunner[] databases)
        {
            // Keys the databases from 1, so the first database given becomes work database 1 and
            // the second becomes work database 2.
            return facade.RunQueueOfOperation(null, new[] { operation }, Enumerable.Range(0, databases.Length).ToDictionary(i => i + 1, i => databases[i]));
        }

        [Fact]
        public void OnionContainerReadsTheHighestLayerAndRemoveModulePeelsTheLayersAboveIt()
        {
            var container = new OnionContainer();
            var option = CommonOptions.Module.DirectSet.SelectedObjects;
            var selected = new SelectedObjectCollection();
            // Two direct sets stack, and a read returns the later one, selected.
            container.DirectSet(SQLite, option, new SelectedObjectCollection());
            container.DirectSet(SQLite, option, selected);
            Assert.Same(selected, container.GetHigherValue<SelectedObjectCollection>(OnionInfos.SelectedObjects));

            // Setting null on top hides selected. The Compare layer added above holds only models,
            // so the read still gives null.
            container.DirectSet(SQLite, option, null);
            var compare = new Layer(ModuleInfos.Compare);
            compare.Set(OnionInfos.Models, new SourceModelCollection());
            container.Add(compare);
            Assert.Null(container.GetHigherValue<SelectedObjectCollection>(OnionInfos.SelectedObjects));

            // Removing the DirectSet module is expected to peel its top layer and the Compare
            // layer above it, showing selected again and leaving no models.
            container.RemoveModule(ModuleInfos.DirectSet);
            Assert.Same(selected, container.GetHigherValue<SelectedObjectCollection>(OnionInfos.SelectedObjects));
            Assert.Null(container.GetHigherValue<SourceModelCollection>(OnionInfos.Models));
        }

        [Fact]
        public void ApplyCopyTakesEveryValueAndOnlyReadOnlyKeepsTheValuesSet()
        {
            var path = CommonOptions.Model.Sync.GenerationFilePath;
            var other = new OptionsStorage(SQLite, false);
            other.Set(path, "other.sql");
            other.Set(CommonOptions.CommonOperations.RunScript.UseTransaction, true);
            var onlyReadOnly = new OptionsStorage(SQLite, false);
            onlyReadOnly.Set(path, "own.sql");
            // OnlyReadOnly keeps the path this storage set itself but takes UseTransaction, which
            // it never set.
            onlyReadOnly.Apply(other, ApplyConfig.OnlyReadOnly);
            Assert.Equal("own.sql", onlyReadOnly.Get(path));
            Assert.True(onlyReadOnly.Get(CommonOptions.CommonOperations.RunScript.UseTransaction));

            // Copy then overwrites the path with the other storage's value.
            onlyReadOnly.Apply(other, ApplyConfig.Copy);
            Assert.Equal("other.sql", onlyReadOnly.Get(path));
        }

        [Fact]
        public void ThreadPoolManagerKeepsExceptionsByKeyAndRaisesNoThreadEventsThroughAMultiCallBack()
        {
            var events = 0;
            // The ThreadStarted handler sits on a callback wrapped in a MultiCallBack, and the
            // test expects that wrapping to raise no thread events, so events stays 0.
            var callback = new ThreadPoolManagerCallBack<int>(new CallBack());
            callback.ThreadStarted += (s, e) => events++;
            var manager = new ThreadPoolManager<int>(2, new MultiCallBack(new ICallBack[] { callback }));
            var failure = new InvalidOperationException();
            manager.AddProcess(1, cb => { });
            manager.AddProcess(2, cb => { throw failure; });
            // Process 2 throws, and the exception is expected to be kept under key 2 in the result
            // rather than escape Run.
            Assert.Same(failure, manager.Run(2).ExceptionTable.Single(p => p.Key == 2).Value);
            Assert.Equal(0, events);
        }

        [Fact]
        public void PlatformServiceCreatesAFacadeOfItsPlatform()
        {
            Assert.Equal(SQLite, CreateFacade().Platform);
            // A null threading options argument is expected to be refused.
            Assert.Throws<ArgumentNullException>(() => GlobalServices.GetContainer(SQLite).Get<SchemaFacadeService>().CreateFacade(null));
        }

        [Fact]
        public void QueueRaisesItsEventsInOrderAndStopsAtAFailureOrAnAbort()
        {
            var facade = CreateFacade();
            var events = new List<string>();
            facade.QueueStarted += (s, e) => events.Add("queue");
            facade.OperationStarted += (s, e) => events.Add("start " + e.Index);
            facade.OperationCompleted += (s, e) => events.Add(e.Index + " " + e.Result + (e.LastOperation ? " last" : ""));
            facade.QueueCompleted += (s, e) => events.Add("done " + e.Result);
            // An operation whose info nothing maps to, expected to fail the queue with "Operation
            // not found".
            var unknown = new Operation(new OperationInfo<FacadeOperationInfoContent, EmptyArguments>(new FacadeOperationInfoContent(false)), new EmptyArguments());
            var aborted = new CallBack();
            // Aborted before the run, so the first Compare is expected to end with AbortedWarning
            // and the second never to start.
            aborted.Abort();

            Run(facade, Load(ScriptFile(Source), Database(Target)), Compare());
            Assert.Equal("Operation not found", Run(facade, unknown, Compare()).Exception.Message);
            Assert.Equal(ResultValue.AbortedWarning, facade.RunQueueOfOperation(aborted, new[] { Compare(), Compare() }).Result);

            // Only the final operation of a full queue is marked last. The failing and aborted
            // queues stop after operation 0, so their second Compare raises no events.
            Assert.Equal(new[] { "queue", "start 0", "0 Success", "start 1", "1 Success last", "done Success",
                "queue", "start 0", "0 Failure", "done Failure", "queue", "start 0", "0 AbortedWarning", "done AbortedWarning" }, events);
        }

        [Fact]
        public void LoadSourcesGivesTheModelsAndTheirLoadMessages()
        {
            var facade = CreateFacade();
            // CREAT is misspelled. The load is expected to make table a before the second
            // statement fails, leaving one error message and a source model that holds only a.
            Run(facade, Load(ScriptFile("CREATE TABLE a (id INTEGER);\nCREAT TABLE b (id);"), Database(Target)));

            Assert.Equal(MessageTypes.Error, Assert.Single(facade.GetModelLoadMessages(FacadeModel.Source)).Info.Type);
            Assert.Equal("a", ((SQLiteModel)facade.GetSingleModelViewManager(FacadeModel.Source).Model).Objects.Values.Single().Name);
        }

        [Fact]
        public void CompareGivesAMessageAnObjectAndAWarningWhereTheDialectsDiffer()
        {
            var facade = CreateFacade();
            Run(facade, Load(ScriptFile("PRAGMA user_version = 1;\n" + Source), Database(Target)), Compare());

            // Order follows the pair model. Source objects come in schema order, with dept left
            // out because its definition matches, and then old_log, the only target object without
            // a partner.
            Assert.Equal(new[] { "table project", "index ix_title", "view names", "table old_log" }, Names(facade.GetObjectMessages().Select(r => r.Key)));
            Assert.Equal(MessageTypes.Warning, facade.GetCompareMessages().Single(r => r.Key.Count == 0).Message.Info.Type);
            Assert.Equal("user_version 0", facade.GetPairModelViewManager(PairModelDDLScriptViews.Source).Divisor.Name);
        }

        [Fact]
        public void MakeSyncScriptGivesTheScriptItsActionsAndTheirMessages()
        {
            var facade = CreateFacade();
            var file = Path.GetTempFileName();
            var arguments = new MakeSyncScriptArguments(SQLite);
            arguments.Options.Set(CommonOptions.Model.Sync.GenerationFilePath, file);
            Run(facade, Load(ScriptFile(Source), Database(Target)), Compare(), new Operation(MakeSyncScript, arguments));

            Assert.Equal(SyncScript, facade.Script.Storage.Text);
            Assert.Equal(SyncScript, File.ReadAllText(file));
            // Five actions: two drops and three creates.
            Assert.Equal(5, facade.GetActions().Count);
            Assert.Equal(2, Assert.Single(facade.GetActionMessagesWithScriptPoint()).Key.Line);
            Assert.Equal(1, facade.GetMessagesOverview()[MessageTypes.Warning]);

            // With only project selected, the view and old_log differences are skipped, and
            // project has no target object to drop, which leaves a single create.
            arguments.SelectedObjects = new SelectedObjectCollection { SQLiteObject.KeyOf("table", "project") };
            arguments.Options.Set(CommonOptions.Model.Sync.GenerationFilePath, null);
            Run(facade, new Operation(MakeSyncScript, arguments));
            Assert.Equal("CREATE TABLE project (id INTEGER, title TEXT);\n", facade.Script.Storage.Text);

            // The path lies under a file, which cannot be a folder, so writing the script is
            // expected to fail.
            arguments.Options.Set(CommonOptions.Model.Sync.GenerationFilePath, Path.Combine(file, "sync.sql"));
            Assert.Equal(ResultValue.Failure, Run(facade, new Operation(MakeSyncScript, arguments)).Result);
        }

        [Fact]
        public void DeployRunsTheScriptOnEachWorkDatabaseInATransaction()
        {
            var facade = CreateFacade();
            var target = Database(Target);
            var threads = new List<int>();
            facade.ThreadCompleted += (s, e) => { lock (threads) threads.Add(e.Key); };
            var deploy = new Operation(Deploy, new DeployArguments(true, false));
            // Before any load there are no work databases, and deploy is expected to throw rather
            // than return a failure.
            Assert.Equal("Can't define work databases.", Assert.Throws<ApplicationException>(() => Run(facade, deploy)).Message);

            Run(facade, Load(ScriptFile(Source), target), Compare(), new Operation(MakeSyncScript, new MakeSyncScriptArguments(SQLite)));
            // The target database is work database 2, and only its thread is expected to complete.
            Assert.Equal(ResultValue.Success, Run(facade, deploy).WorkDatabases[2].LastOperationResult.Result);
            Assert.Equal(new[] { 2 }, threads);

            // After the first deploy the target already holds project, so the second statement
            // fails there. On the fresh copy of Target both statements run, hence a partial
            // failure.
            var script = new ScriptTextStorage("CREATE TABLE t (id INTEGER);\nCREATE TABLE project (id INTEGER);");
            var result = RunOn(facade, new Operation(DeployScript, new DeployScriptArguments(script, true, false)), target, Database(Target));
            Assert.Equal(ResultValue.PartialFailure, result.Result);
            Assert.Equal(ResultValue.FailureSaveWorkDatabase, result.WorkDatabases[1].LastOperationResult.Result);
            // The failure on work database 1 is expected to roll back its transaction, so table t
            // is not left behind.
            Assert.DoesNotContain(target.ReadSchema(), o => o.Name == "t");
            // The same script on the target alone, with the last flag set, is expected to end with
            // a warning instead of a failure.
            Assert.Equal(ResultValue.Warning, RunOn(facade, new Operation(DeployScript, new DeployScriptArguments(script, true, true)), target).Result);
        }

        [Fact]
        public void RollbackScriptBringsBackTheSchemaThatDeployChanged()
        {
            var facade = CreateFacade();
            var target = Database(Target);
            var before = Schema(target).ToList();
            Run(facade, Load(ScriptFile(Source), target), Compare(), new Operation(MakeSyncScript, new MakeSyncScriptArguments(SQLite)));
            Run(facade, new Operation(Deploy, new DeployArguments(true, false)), new Operation(MakeRollbackScript, new EmptyArguments()));
            Assert.Contains("CREATE TABLE old_log", facade.RollBackScript.Text);
            // Running the rollback script on the deployed target is expected to give back the
            // schema captured before the deploy, old_log included.
            target.Execute(facade.RollBackScript.Text);
            Assert.Equal(before, Schema(target));
            // Making the rollback script leaves the sync script unchanged.
            Assert.Equal(SyncScript, facade.Script.Storage.Text);
        }

        [Fact]
        public void MakeBackupCopiesEachWorkDatabaseBesideItself()
        {
            var path = Path.GetTempFileName();
            var target = Database(Target, path);
            Assert.Equal(ResultValue.Success, RunOn(CreateFacade(), new Operation(MakeBackup, new EmptyArguments()), target).Result);
            // Backup deletes any old path.bak and writes a copy there with VACUUM INTO, so a
            // runner opened on that file shows the same schema.
            Assert.Equal(Schema(target), Schema(new SQLiteScriptRunner(path + ".bak")));
        }

        [Fact]
        public void CompareWithMappingPairsARenamedTable()
        {
            var facade = CreateFacade();
            var target = Database("CREATE TABLE dept (id INTEGER);\nCREATE TABLE employees (id INTEGER);");
            Run(facade, Load(ScriptFile("CREATE TABLE dept (id INTEGER);\nCREATE TABLE emp (id INTEGER);"), target), Compare(), new Operation(PrepareMapping, new EmptyArguments()));
            // dept matches, while emp and employees each stand alone, which gives two messages.
            Assert.Equal(2, facade.GetObjectMessages().Count);

            var mapping = facade.GetMappingTable();
            // The generated mapping holds only paired objects, so dept maps to itself and emp is
            // absent until added.
            Assert.Equal("dept", mapping["dept"]);
            mapping.Add("emp", "employees");
            // With emp mapped, the source emp is looked up as table employees. Definitions skip
            // the name, so both read " (id INTEGER)" and nothing differs.
            Run(facade, new Operation(CompareWithMapping, new CompareWithMappingArguments(mapping, true)));
            Assert.Empty(facade.GetObjectMessages());
        }

        [Fact]
        public void MultiSyncScriptMakesEveryTargetLikeTheSource()
        {
            var facade = CreateFacade();
            var first = Database("CREATE TABLE dept (id INTEGER, name TEXT);\nCREATE TABLE old_log (id INTEGER);");
            var second = Database("CREATE TABLE dept (id INTEGER);\nCREATE TABLE project (id INTEGER, title TEXT);");
            var sources = new SourceInfoCollection();
            sources.AddSource(new SourceInfo(ScriptFile(Source)));
            sources.Add(new SourceInfo(first));
            sources.Add(new SourceInfo(second));
            // Each source-only object is dropped before it is created, and drops and creates are
            // merged by key over both targets. The one script therefore drops project, ix_title,
            // names, old_log and dept, then creates project, dept, names and ix_title.
            Run(facade, new Operation(MultiCompare, new MultiCompareArguments(SQLite, sources)), new Operation(MakeMultiSyncScript, new MakeSyncScriptArguments(SQLite)));
            Assert.True(facade.IsMutiTarget);
            Assert.Equal(2, facade.GetMultiPairModelViewManager().Model.Pairs.Count);

            // The merged script runs on both databases, and IF EXISTS lets each drop pass where
            // that database lacks the object.
            Assert.Equal(ResultValue.Success, RunOn(facade, new Operation(Deploy, new DeployArguments(true, false)), first, second).Result);
            Assert.Equal(Schema(Database(Source)), Schema(first));
            Assert.Equal(Schema(Database(Source)), Schema(second));
        }

        [Fact]
        public void NormalizationMakesWhiteSpaceNoDifference()
        {
            var facade = CreateFacade();
            var target = Database("CREATE TABLE dept (id INTEGER);\nCREATE VIEW v AS SELECT id FROM dept;");
            Run(facade, Load(ScriptFile("CREATE TABLE dept (id INTEGER);\nCREATE VIEW v AS\n    SELECT id\n    FROM dept;"), target), Compare());
            // The source view spans several lines with indents while the target's view is on one
            // line, so only v differs.
            Assert.Single(facade.GetObjectMessages());
            // Normalization collapses each run of white space to a single space in every loaded
            // model. After that both views read "AS SELECT id FROM dept", and the new Compare
            // finds no difference.
            Run(facade, new Operation(Normalization, new NormalizationArguments(SQLite)), Compare());
            Assert.Empty(facade.GetObjectMessages());
        }

        [Fact]
        public void MakeDDLScriptCreatesTheSourceObjectsOrTheSelectedOnes()
        {
            var facade = CreateFacade();
            var arguments = new MakeDDLScriptArguments(SQLite);
            // The DDL step pairs the source with an empty model, so every source object is created
            // and nothing is dropped. Running that script on a new database reproduces the source
            // schema.
            Run(facade, Load(ScriptFile(Source), Database(Target)), new Operation(MakeDDLScript, arguments));
            Assert.Equal(Schema(Database(Source)), Schema(Database(facade.Script.Storage.Text)));

            arguments.SelectedObjects = new SelectedObjectCollection { SQLiteObject.KeyOf("index", "ix_title") };
            // Selecting the index alone gives just its create.
            Run(facade, new Operation(MakeDDLScript, arguments));
            Assert.Equal("CREATE INDEX ix_title ON project(title);\n", facade.Script.Storage.Text);
        }

        [Fact]
        public void DependencySearchAddsTheIndexTriggerAndViewOfASelectedTable()
        {
            var facade = CreateFacade();
            var script = "CREATE TABLE dept (id INTEGER);\nCREATE TABLE other (id INTEGER);\nCREATE INDEX ix ON dept(id);\nCREATE TRIGGER tr AFTER INSERT ON dept BEGIN SELECT 1; END;\nCREATE VIEW v AS SELECT id FROM dept;";
            var selected = new SelectedObjectCollection { SQLiteObject.KeyOf("table", "dept") };
            // The selected table comes first, then, in model order, the non-table objects whose
            // SQL names dept as a whole word. The table other is never added.
            var expected = new[] { "table dept", "index ix", "trigger tr", "view v" };
            Run(facade, Load(ScriptFile(script), Database("CREATE TABLE dept (id INTEGER);")), Compare());
            Run(facade, new Operation(FindModelDependencies, new DependModelSearcherArguments(SQLite) { SelectedObjects = selected }));
            Assert.Equal(expected, Names(facade.SelectedObjects));

            // The pair search looks in both models. The target's only object is dept, a table and
            // already selected, so the result is the same.
            Run(facade, new Operation(FindPairModelDependencies, new DependPairModelSearcherArguments(SQLite) { SelectedObjects = selected }));
            Assert.Equal(expected, Names(facade.SelectedObjects));
            Assert.Equal(expected, Names(facade.GetDependObjectManager(null).GetDependObjects(selected)));
        }

        [Fact]
        public void ParseScriptReadsTheChangedScriptAgain()
        {
            var facade = CreateFacade();
            var file = ScriptFile("CREATE TABLE a (id INTEGER);");
            Run(facade, Load(file, Database(Target)));
            // The file is rewritten after the load, and ParseScript is expected to read it again,
            // replacing a with b in the source model.
            File.WriteAllText(file, "CREATE TABLE b (id INTEGER);");
            Run(facade, new Operation(ParseScript, new ParseScriptArguments(SQLite)));
            Assert.Equal("b", ((SQLiteModel)facade.GetSingleModelViewManager(FacadeModel.Source).Model).Objects.Values.Single().Name);
        }
    }
}
