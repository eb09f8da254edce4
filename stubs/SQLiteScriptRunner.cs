// Stand-in: the SQLite platform's connection to a database file; it also reads the schema back.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Quest.Shared.Data;

namespace Quest.Schema.SQLite
{
    public sealed class SQLiteScriptRunner : IScriptRunner, IDisposable
    {
        readonly string m_fileName;

        readonly SqliteConnection m_connection;

        SqliteTransaction m_transaction;

        public SQLiteScriptRunner(string fileName)
        {
            m_fileName = fileName;
            m_connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = fileName, Pooling = false }.ToString());
            m_connection.Open();
        }

        public long UserVersion
        {
            get
            {
                using (var command = CreateCommand("PRAGMA user_version"))
                {
                    return (long)command.ExecuteScalar();
                }
            }
        }

        public void Execute(string script)
        {
            using (var command = CreateCommand(script))
            {
                command.ExecuteNonQuery();
            }
        }

        public void BeginTransaction()
        {
            m_transaction = m_connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            m_transaction.Commit();
            m_transaction = null;
        }

        public void RollbackTransaction()
        {
            m_transaction.Rollback();
            m_transaction = null;
        }

        public List<SQLiteObject> ReadSchema()
        {
            var objects = new List<SQLiteObject>();
            using (var command = CreateCommand("SELECT type, name, sql FROM sqlite_master WHERE sql IS NOT NULL AND name NOT LIKE 'sqlite_%' ORDER BY rowid"))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    objects.Add(new SQLiteObject(reader.GetString(0), reader.GetString(1), reader.GetString(2)));
                }
            }
            return objects;
        }

        public void Backup()
        {
            File.Delete(m_fileName + ".bak");
            Execute("VACUUM INTO '" + m_fileName.Replace("'", "''") + ".bak'");
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }

        SqliteCommand CreateCommand(string text)
        {
            var command = m_connection.CreateCommand();
            command.Transaction = m_transaction;
            command.CommandText = text;
            return command;
        }
    }
}
