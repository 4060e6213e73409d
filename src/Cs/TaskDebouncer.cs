using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Da.Cs
{
    /// <summary>
    /// Runs the last of a quick series of works: each call waits a short delay and is cancelled
    /// when another call arrives, so only the latest work runs to the end.
    /// </summary>
    public sealed class TaskDebouncer<T>
    {
        const int delayMilliseconds = 100;

        readonly object gate = new object();
        CancellationTokenSource pending;
        Task processing = Task.CompletedTask;

        /// <summary>Completes when every work started so far has ended (faulting if one failed).</summary>
        public Task Processing
        {
            get { lock (gate) return processing; }
        }

        /// <summary>
        /// The work's result, or None when the work was superseded or cancelled before it ended.
        /// </summary>
        public Task<FSharpOption<T>> Debounce(Func<CancellationToken, Task<T>> work)
        {
            lock (gate)
            {
                pending?.Cancel();
                pending = new CancellationTokenSource();
                var task = run(work, pending.Token);
                processing = processing.IsCompleted ? task : Task.WhenAll(processing, task);
                return task;
            }
        }

        /// <summary>Cancels the work waiting or running; its Debounce gives None.</summary>
        public void Cancel()
        {
            lock (gate)
            {
                pending?.Cancel();
                pending = null;
            }
        }

        static async Task<FSharpOption<T>> run(Func<CancellationToken, Task<T>> work, CancellationToken ct)
        {
            try
            {
                await Task.Delay(delayMilliseconds, ct);
                var result = await work(ct);
                return ct.IsCancellationRequested ? FSharpOption<T>.None : FSharpOption<T>.Some(result);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return FSharpOption<T>.None;
            }
        }
    }

    /// <summary>A TaskDebouncer per key: works for different keys do not cancel each other.</summary>
    public sealed class TaskDebouncerByKey<T, TKey>
    {
        readonly Dictionary<TKey, TaskDebouncer<T>> debouncers = new Dictionary<TKey, TaskDebouncer<T>>();

        /// <summary>Completes when the works of every key have ended.</summary>
        public Task Processing
        {
            get { lock (debouncers) return Task.WhenAll(debouncers.Values.Select(d => d.Processing)); }
        }

        public Task<FSharpOption<T>> Debounce(TKey key, Func<CancellationToken, Task<T>> work)
        {
            TaskDebouncer<T> debouncer;
            lock (debouncers)
            {
                if (!debouncers.TryGetValue(key, out debouncer))
                    debouncers.Add(key, debouncer = new TaskDebouncer<T>());
            }
            return debouncer.Debounce(work);
        }
    }
}
