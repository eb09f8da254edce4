/*
 * Contract for running script text against a database, with explicit begin, commit and rollback of
 * a transaction.
 */
namespace Quest.Shared.Data
{
    public interface IScriptRunner
    {
        void Execute(string script);

        void BeginTransaction();

        void CommitTransaction();

        void RollbackTransaction();
    }
}
