/*
 * Lets a caller stop waiting on a task when a token is cancelled; the task keeps running, and its
 * later result or fault is ignored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TubeSaver.Utility
{
    public static class TaskExtentions
    {
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            // A token that is already cancelled runs the callback at once, so the wait throws
            // immediately.
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
                if (task != await Task.WhenAny(task, tcs.Task))
                    throw new OperationCanceledException(cancellationToken);
            return await task;
        }
    }
}
