// Stand-in for Firebase.Extensions: ContinueWithOnMainThread runs the continuation on the engine's
// frame loop (UnityEngine.HeadlessHost.Post), at a later frame, as the scripts expect on Unity's main thread.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>The returned task completes once the continuation has run (faulted if it threw).</summary>
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation) =>
            OnLoop(task, () => continuation(task));

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation) =>
            OnLoop(task, () => continuation(task));

        private static Task OnLoop(Task task, Action run)
        {
            var done = new TaskCompletionSource<bool>();
            // ExecuteSynchronously: the continuation is queued on the loop the moment the task completes,
            // so work posted after completing a task (e.g. auth state events) runs after it.
            task.ContinueWith(_ => HeadlessHost.Post(() =>
            {
                try { run(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }), TaskContinuationOptions.ExecuteSynchronously);
            return done.Task;
        }
    }
}
