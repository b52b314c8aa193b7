/*
 * Builds a SQLite connection to "<DatabaseStorage>.db3" in the personal folder, yielding null when
 * opening fails.
 */
using System;
using System.IO;
using Common.Core;
using Common.Core.Helpers;
using SQLite;

namespace Common.CoreDroid.Helpers
{
    public class SqLite : ISqLite
    {
        public SQLiteConnection Connection
        {
            // Each read opens a new connection, so callers own closing it.
            get
            {
                var databaseName = ApplicationBase.Current.DatabaseStorage;

                var dbFileName = $@"{databaseName}.db3";

                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), dbFileName);

                try
                {
                    return new SQLiteConnection(path, true);
                }
                catch (Exception)
                {
                    //ignore
                }

                // Reached only when the constructor threw, so callers must check for null.
                return null;
            }
        }
    }
}
