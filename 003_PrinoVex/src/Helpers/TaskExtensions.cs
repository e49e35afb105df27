/*
 * Lets a SemaphoreSlim be held through a disposable scope, and starts tasks or actions without
 * awaiting them, either dropping their failures or logging them to App.Engine.Logger.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the semaphore and hands back a scope that releases it when disposed.
        /// </summary>
        public static IDisposable Lock(this System.Threading.SemaphoreSlim semaphore)
        {
            // Blocks synchronously; each Dispose of the returned scope releases one slot.
            semaphore.Wait();
            return new SemaphoreScope(semaphore);
        }

        private sealed class SemaphoreScope(System.Threading.SemaphoreSlim semaphore) : IDisposable
        {
            public void Dispose() => semaphore.Release();
        }

        public static void Forget(this Task task)
        {
            // Successfully finished or canceled tasks are skipped; running or faulted ones are
            // awaited so any exception gets observed.
            if (!task.IsCompleted || task.IsFaulted)
            {
                _ = ForgetAwaited(task);
            }
        }

        private static async Task ForgetAwaited(Task task)
        {
            // SuppressThrowing lets the await end without rethrowing a fault or cancellation.
            await task.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
        }

        public static void Forget(Action action)
        {
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    App.Engine.Logger.LogError(ex, "Fire-and-forget handler failed.");
                }
            });
        }

        public static void ForgetAndLog(Task action)
        {
            Task.Run(async () =>
            {
                try
                {
                    // Failures of the awaited task are logged, not left on the discarded Task.Run
                    // task.
                    await action;
                }
                catch (Exception ex)
                {
                    App.Engine.Logger.LogError(ex, "Fire-and-forget handler failed.");
                }
            });
        }
    }
}
