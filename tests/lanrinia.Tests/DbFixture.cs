using System;
using System.IO;
using Common;
using Xunit;

namespace lanrinia.Tests
{
    /// <summary>
    /// A new local database from the program's schema, shared by the tests that use SQLiteConn and R.
    /// </summary>
    public class DbFixture
    {
        public DbFixture()
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lanrinia.db"));
            SQLiteConn.GetInstance().initDB();
        }
    }

    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<DbFixture>
    {
    }
}
