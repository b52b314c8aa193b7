using System;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Runs asynchronous work to completion for callers that cannot await, such as
    /// constructors.
    /// </summary>
    public static class AsyncHelpers
    {
        /// <summary>
        /// The work runs on the thread pool, so blocking the main thread here cannot deadlock on
        /// continuations that would need the main thread.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> task)
        {
            Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
