/*
 * Checks that LocalDatabase.Instance, in the app launched signed out, keeps cached task lists
 * keyed by user, folder code and filter, and cached folder lists keyed by user and filter. Each
 * async call is waited on before the next one, so the saves land in order and the reads see them.
 */
using System.Collections.Generic;
using System.Linq;
using AndroidHost;
using SmartTask.Helpers;
using SmartTask.Model;
using Xunit;

namespace App.Tests
{
    /// <summary>The app's local cache (LocalDatabase over the controllers and local repositories), in the started app's database.</summary>
    public class LocalDatabaseTests : IClassFixture<AppHost>
    {
        readonly AppHost _app;

        public LocalDatabaseTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void CachesKeepOneListPerUserFolderAndFilter()
        {
            _app.LaunchSignedOut();
            var db = LocalDatabase.Instance;

            db.UpdateOrSaveTasksAsync("U9", "", TaskFilter.My, new List<TaskItem> { new TaskItem { Id = 1 } }).Wait();
            db.UpdateOrSaveTasksAsync("U9", "", TaskFilter.Issued, new List<TaskItem> { new TaskItem { Id = 2 } }).Wait();
            db.UpdateOrSaveTasksAsync("U9", "DONE", TaskFilter.My, new List<TaskItem> { new TaskItem { Id = 4 } }).Wait();
            // A second save for the same user, folder and filter replaces the list: the read then
            // gives only 3, not both 1 and 3.
            db.UpdateOrSaveTasksAsync("U9", "", TaskFilter.My, new List<TaskItem> { new TaskItem { Id = 3 } }).Wait();

            Assert.Equal(new[] { 3 }, db.GetTasksAsync("U9", "", TaskFilter.My).Result.Select(t => t.Id));
            Assert.Equal(new[] { 2 }, db.GetTasksAsync("U9", "", TaskFilter.Issued).Result.Select(t => t.Id));
            // The "DONE" folder keeps its own list, untouched by the saves to the "" folder with
            // the same filter.
            Assert.Equal(new[] { 4 }, db.GetTasksAsync("U9", "DONE", TaskFilter.My).Result.Select(t => t.Id));

            db.UpdateOrSaveFoldersAsync("U9", TaskFilter.My, new List<Folder> { new Folder("", "All", 2) }).Wait();
            db.UpdateOrSaveFoldersAsync("U9", TaskFilter.Issued, new List<Folder> { new Folder("", "All", 1), new Folder("DONE", "Done", 1) }).Wait();

            Assert.Equal(new[] { 2 }, db.GetFoldersAsync("U9", TaskFilter.My).Result.Select(f => f.Count));
            // Folder lists for the two filters don't mix: My keeps one folder with count 2, and
            // Issued keeps both of its codes in order.
            Assert.Equal(new[] { "", "DONE" }, db.GetFoldersAsync("U9", TaskFilter.Issued).Result.Select(f => f.Code));
            Assert.Empty(Host.Errors);
        }
    }
}
