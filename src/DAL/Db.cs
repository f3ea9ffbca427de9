/*
 * Hands each statement to Dapper on the thread's open transaction connection, or else on a new
 * connection that is closed as soon as the statement ends. Open also runs the embedded Schema.sql
 * the first time a connection string is opened in this process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Encore.DAL
{
    // Runs SQL on the database that ENCORE_DB names, in the thread's DALTransaction while one is open.
    internal static class Db
    {
        /// <summary>
        /// Connection strings whose schema has already run in this process; locked because threads
        /// may open connections at once.
        /// </summary>
        private static HashSet<string> preparedDatabases = new HashSet<string>();

        internal static SqliteConnection Open()
        {
            // Read on every open, so changing ENCORE_DB, as each test does, sends later calls to
            // the new file.
            string connectionString = Environment.GetEnvironmentVariable("ENCORE_DB") ?? "Data Source=encore.db";
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            lock (preparedDatabases)
            {
                // Add is true only for a string not seen before; a new process runs the script
                // again even on an existing file.
                if (preparedDatabases.Add(connectionString))
                {
                    connection.Execute(new StreamReader(typeof(Db).Assembly.GetManifestResourceStream("Encore.DAL.Schema.sql")).ReadToEnd());
                }
            }
            return connection;
        }

        internal static List<T> Query<T>(string sql, object param)
        {
            return Run((connection, transaction) => connection.Query<T>(sql, param, transaction).ToList());
        }

        internal static T Scalar<T>(string sql, object param)
        {
            return Run((connection, transaction) => connection.ExecuteScalar<T>(sql, param, transaction));
        }

        internal static int Execute(string sql, object param)
        {
            return Run((connection, transaction) => connection.Execute(sql, param, transaction));
        }

        private static T Run<T>(Func<SqliteConnection, SqliteTransaction, T> work)
        {
            // Current is per thread, so only a transaction begun on this thread is joined, and its
            // connection is left open for it.
            SqliteTransaction transaction = DALTransaction.Current;
            if (transaction != null)
            {
                return work(transaction.Connection, transaction);
            }
            // Query materialises rows with ToList before this connection is disposed.
            using (SqliteConnection connection = Open())
            {
                return work(connection, null);
            }
        }
    }
}
