using System.Threading.Tasks;

namespace SOLSALIA.Common.Utils
{
    /// <summary>
    /// A manual reset event that can be awaited.
    /// </summary>
    public class AsyncManualResetEvent
    {
        /// <summary>
        /// Continuations run asynchronously, so awaiters never resume inline inside the thread
        /// calling Set.
        /// </summary>
        private readonly TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Set()
        {
            // The Try form makes repeated Set calls harmless; once set, the event stays set.
            completion.TrySetResult(true);
        }

        public Task WaitAsync()
        {
            return completion.Task;
        }
    }
}
