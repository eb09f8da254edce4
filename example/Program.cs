// Compares a source script with a target database on the SQLite stand-in platform.
using System;
using System.Linq;
using Quest.Schema.Common.Facade.Interfaces;
using Quest.Schema.Common.Facade.Interfaces.Operations;
using Quest.Schema.Common.Facade.Interfaces.Operations.Base;
using Quest.Schema.Common.Interfaces.Sources;
using Quest.Schema.SQLite;
using Quest.Shared;
using Quest.Shared.DependencyInjection;
using Quest.Shared.Processing.Threading;

namespace Quest.Schema.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Each step resolves against a per-platform service container. GetContainer creates an
            // empty container the first time a platform is asked for, and Get throws when no
            // service of the requested type is in it, so the platform's registration call runs
            // before the lookup.
            var platform = ProviderPlatforms.SQLite;
            SQLitePlatform.Register();
            IFacade facade = GlobalServices.GetContainer(platform).Get<SchemaFacadeService>().CreateFacade(new MultiThreadingOptions(2));
            var sources = new SourceInfoCollection();
            // At least two arguments are needed: the first is a script file path used as the
            // source, and the second goes to SQLiteScriptRunner for the target. With fewer, the
            // indexing throws. Being added first, the source gets slot number 1 and the target
            // gets 2.
            sources.AddSource(new SourceInfo(args[0]));
            sources.AddTarget(new SourceInfo(new SQLiteScriptRunner(args[1])));
            // The three operations run as one queue in this order: load, compare, then build the
            // sync script. The returned Result and Exception describe the queue as a whole.
            var compare = facade.RunQueueOfOperation(null, new[]
            {
                new Operation(CommonOperations.LoadSources, new SourcesArguments(platform, sources)),
                new Operation(CommonOperations.Compare, new CompareArguments(platform)),
                new Operation(CommonOperations.MakeSyncScript, new MakeSyncScriptArguments(platform))
            });
            Console.WriteLine("compare: {0} {1}", compare.Result, compare.Exception);
            // Each record pairs a message with its key. Only the message type and text are
            // printed.
            foreach (var record in facade.GetCompareMessages())
            {
                Console.WriteLine("  {0}: {1}", record.Message.Info.Type, record.Message.Info.Text);
            }
            Console.Write("sync script:\n" + facade.Script.Storage.Text);
            // The flag is matched against every argument, including the first two, so it is
            // normally given as a third argument.
            if (args.Contains("--deploy"))
            {
                var deploy = facade.RunQueueOfOperation(null, new[] { new Operation(CommonOperations.Deploy, new DeployArguments(true, false)) });
                foreach (var database in deploy.WorkDatabases)
                {
                    Console.WriteLine("database {0}: {1} {2}", database.Id, database.LastOperationResult.Result, database.LastOperationResult.Exception);
                }
                // The rollback script is built by a separate single operation, run after the
                // deploy queue.
                facade.RunOperation(null, new Operation(CommonOperations.MakeRollbackScript, new EmptyArguments()));
                Console.Write("rollback script:\n" + facade.RollBackScript.Text);
            }
            // The exit code is 0 whatever the operations returned, so failures show only in the
            // printed output.
            return 0;
        }
    }
}
