using System;
using Encore.DAL.Interface;
using Microsoft.Data.Sqlite;

namespace Encore.DAL
{
    // A transaction of the current thread: every DAL call made while it is open runs on it.
    public class DALTransaction : IDALTransaction
    {
        [ThreadStatic]
        internal static SqliteTransaction Current;

        public void BeginTransaction()
        {
            Current = Db.Open().BeginTransaction();
        }

        public void CommitTransaction()
        {
            End(Current.Commit);
        }

        public void RollbackTransaction()
        {
            End(Current.Rollback);
        }

        private static void End(Action end)
        {
            // The transaction lets go of its connection when it ends, so the connection is taken first.
            using (SqliteConnection connection = Current.Connection)
            using (Current)
            {
                Current = null;
                end();
            }
        }
    }
}
