/*
 * Tests LocalDatabaseRepositoryBase against a real SQLite file. Each test points TestSqLite at a
 * new temp database file, and TestSqLite's static constructor registers it with Xamarin.Forms
 * DependencyService as the ISqLite service. TestSqLite records every connection it hands out so
 * CloseAndDelete can dispose them all before deleting the file. When no other test has set
 * platform services, AssembliesOnlyPlatformServices supplies the assembly list that
 * DependencyService needs. The tests cover table creation across repository instances, replace
 * versus insert on a duplicate key, retrieving a missing key, and deleting all rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace CommonCore.Tests
{
    /// <summary>
    /// LocalDatabaseRepositoryBase on a real SQLite file, reached through DependencyService as the
    /// platform's ISqLite gives it.
    /// </summary>
    public class LocalDatabaseRepositoryBaseTests : IDisposable
    {
        /// <summary>
        /// Minimal entity whose string Id is the primary key, so SQLite itself rejects or replaces
        /// rows with a duplicate key.
        /// </summary>
        public class Note
        {
            [PrimaryKey]
            public string Id { get; set; }

            public string Text { get; set; }
        }

        public LocalDatabaseRepositoryBaseTests()
        {
            // xUnit creates a new class instance for every test, so each test gets its own
            // database file named by a fresh GUID.
            TestSqLite.Use(Path.Combine(Path.GetTempPath(), "commoncore-" + Guid.NewGuid().ToString("N") + ".db3"));
        }

        public void Dispose()
        {
            // Runs after each test and closes every connection the test opened before the file is
            // removed.
            TestSqLite.CloseAndDelete();
        }

        [Fact]
        public void TableIsCreatedOnceAndKeptByLaterRepositories()
        {
            // A first repository writes a row. A second, separate repository must then find that
            // row and must not recreate an empty table.
            new LocalDatabaseRepositoryBase<Note, string>().SaveRecord(new Note { Id = "a", Text = "first" });

            var again = new LocalDatabaseRepositoryBase<Note, string>();

            Assert.Equal("first", again.Retrieve("a").Text);
            // sqlite_master has one row per table, so a count of 1 means no second table named
            // Note was made.
            Assert.Equal(1, TestSqLite.TableCount(nameof(Note)));
        }

        [Fact]
        public void SaveRecordReplacesRowWithSameKey()
        {
            var repository = new LocalDatabaseRepositoryBase<Note, string>();

            repository.SaveRecord(new Note { Id = "a", Text = "old" });
            // Saving with an existing key reports 1 affected row and leaves only the new text in a
            // single row.
            Assert.Equal(1, repository.SaveRecord(new Note { Id = "a", Text = "new" }));

            Assert.Equal("new", repository.Retrieve().Single().Text);
        }

        [Fact]
        public void InsertRecordOfDuplicateKeyFails()
        {
            var repository = new LocalDatabaseRepositoryBase<Note, string>();
            repository.InsertRecord(new Note { Id = "a", Text = "old" });

            // The primary key makes the second insert throw, and the first row's text stays in
            // place.
            Assert.ThrowsAny<SQLiteException>(() => repository.InsertRecord(new Note { Id = "a", Text = "new" }));
            Assert.Equal("old", repository.Retrieve("a").Text);
        }

        [Fact]
        public void RetrieveOfMissingKeyThrows()
        {
            var repository = new LocalDatabaseRepositoryBase<Note, string>();

            // A missing key throws instead of returning null.
            Assert.ThrowsAny<InvalidOperationException>(() => repository.Retrieve("missing"));
        }

        [Fact]
        public void DeleteAllRecordsKeepsTable()
        {
            var repository = new LocalDatabaseRepositoryBase<Note, string>();
            repository.Save(new[] { new Note { Id = "a" }, new Note { Id = "b" } });

            // Returns the number of deleted rows, 2 here.
            Assert.Equal(2, repository.DeleteAllRecords());

            Assert.Empty(repository.Retrieve());
            // The table itself still exists after all its rows are deleted.
            Assert.Equal(1, TestSqLite.TableCount(nameof(Note)));
        }
    }

    /// <summary>
    /// The test's ISqLite: like the platform's, each read opens a new connection, here to the
    /// current test's database file.
    /// </summary>
    public class TestSqLite : ISqLite
    {
        /// <summary>
        /// Static, so every TestSqLite that DependencyService creates opens the file the current
        /// test chose through Use.
        /// </summary>
        static string _path;
        /// <summary>
        /// Every connection ever handed out. It is shared between threads, so each access takes its
        /// lock.
        /// </summary>
        static readonly List<SQLiteConnection> _opened = new List<SQLiteConnection>();

        static TestSqLite()
        {
            // DependencyService looks for [Dependency] attributes in the platform's assemblies
            // before its first Get, so Xamarin.Forms needs platform services to ask; platform
            // services that other tests set are kept.
            try
            {
                // Reading PlatformServices throws InvalidOperationException when none are set, and
                // only in that case are they replaced.
                _ = Device.PlatformServices;
            }
            catch (InvalidOperationException)
            {
                Device.PlatformServices = new AssembliesOnlyPlatformServices();
            }

            // The static constructor runs on first use of TestSqLite, which is the Use call in the
            // test constructor, so the registration is in place before any repository is built.
            DependencyService.Register<ISqLite, TestSqLite>();
        }

        public static void Use(string path)
        {
            _path = path;
        }

        public static int TableCount(string name)
        {
            // Opens a fresh connection, which is recorded in _opened like any other.
            return new TestSqLite().Connection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=?", name);
        }

        public static void CloseAndDelete()
        {
            lock (_opened)
            {
                _opened.ForEach(c => c.Dispose());
                _opened.Clear();
            }

            // File.Delete does not throw when the file was never created.
            File.Delete(_path);
        }

        public SQLiteConnection Connection
        {
            get
            {
                // A new connection on every read, never cached. The second argument is
                // sqlite-net's storeDateTimeAsTicks flag.
                var connection = new SQLiteConnection(_path, true);
                lock (_opened)
                    _opened.Add(connection);
                return connection;
            }
        }
    }

    /// <summary>
    /// Platform services for DependencyService alone: it only lists the loaded assemblies.
    /// </summary>
    class AssembliesOnlyPlatformServices : IPlatformServices
    {
        /// <summary>
        /// DependencyService scans these assemblies for [Dependency] attributes.
        /// </summary>
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// Every other member throws, so any use of these services beyond the assembly list fails
        /// at once.
        /// </summary>
        public bool IsInvokeRequired => throw new NotSupportedException();
        public OSAppTheme RequestedTheme => throw new NotSupportedException();
        public string RuntimePlatform => throw new NotSupportedException();
        public void BeginInvokeOnMainThread(Action action) => throw new NotSupportedException();
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}
