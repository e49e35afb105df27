using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Manages the cache of PDF page image streams and orchestrates page warm-up across
    /// viewport, near and remote tiers with concurrency control and cancellation support.
    /// </summary>
    internal class PdfPageCacheManager
    {
        #region Private Fields
        /// <summary>
        /// Holds one rendered image per page index. The cache owns these streams and disposes them
        /// on trim, unload and dispose, so callers only ever get copies.
        /// </summary>
        private readonly ConcurrentDictionary<int, MemoryStream> _cache = new ConcurrentDictionary<int, MemoryStream>();

        // De-dup guard: tracks pages that are currently cached or queued for warmup.
        private readonly ConcurrentDictionary<int, byte> _enqueued = new ConcurrentDictionary<int, byte>();

        // Priority-separated queues: viewport (highest), near-visible (medium), far-remote (lowest)
        private readonly ConcurrentQueue<WarmupRequest> _highPriorityQueue = new ConcurrentQueue<WarmupRequest>();
        private readonly ConcurrentQueue<WarmupRequest> _mediumPriorityQueue = new ConcurrentQueue<WarmupRequest>();
        private readonly ConcurrentQueue<WarmupRequest> _lowPriorityQueue = new ConcurrentQueue<WarmupRequest>();

        // Limits native engine concurrency to 2 parallel renders.
        private readonly SemaphoreSlim _concurrencyLimiter = new SemaphoreSlim(2);

        /// <summary>
        /// Passed to each render call and read when the render is dispatched, so replacing it
        /// affects only renders dispatched afterwards.
        /// </summary>
        private CancellationTokenSource _warmupCancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Stops the queue loop only. Renders already dispatched run on the warmup token instead.
        /// </summary>
        private CancellationTokenSource _workerCancellationSource = new CancellationTokenSource();
        private Task? _worker;

        #endregion

        #region Internal Properties
        /// <summary>
        /// Gets or sets pdf content manager
        /// </summary>
        internal PdfPageContentManager? PdfPageContentManager { get; set; }

        /// <summary>
        /// Gets or sets the page size multiplier to be applied during warmup.
        /// </summary>
        internal double PageSizeMultiplier { get; set; } = 1;

        #endregion

        #region Internal Events
        /// <summary>
        /// Occurs when a page image has been cached.
        /// </summary>        
        internal event EventHandler<int>? PageCached;
        #endregion

        #region Internal Methods

        /// <summary>
        /// Sets the content manager and starts the background warmup worker.
        /// </summary>
        /// <param name="manager">The PDF page content manager.</param>
        internal void SetContentManager(PdfPageContentManager manager)
        {
            // Only the first manager is taken. Later calls are ignored until Unload or Dispose
            // sets the property back to null.
            if (PdfPageContentManager == null)
            {
                PdfPageContentManager = manager;
                EnsureWorker();
            }
        }

        /// <summary>
        /// Ensures the background worker task is running.
        /// Called on document load and whenever new warmup work is enqueued
        /// to recover from a possibly-dead worker task without resetting cache state.
        /// </summary>
        private void EnsureWorker()
        {
            // A worker that has completed, been cancelled or faulted counts as dead. EnsureWorker
            // then starts a new one without touching the cache or the queues.
            var isWorkerAlive = _worker != null && !_worker.IsCompleted && !_worker.IsCanceled;
            if (!isWorkerAlive || _worker!.IsFaulted)
            {
                // Create a fresh CTS so a previously cancelled token doesn't kill the new worker
                if (_workerCancellationSource.IsCancellationRequested)
                    _workerCancellationSource = new CancellationTokenSource();
                // The token is read once here, so this worker keeps it even if the source is
                // replaced later.
                _worker = Task.Run(() => ProcessQueuesAsync(_workerCancellationSource.Token));
            }
        }

        /// <summary>
        /// Attempts to retrieve a cached page image stream as a fresh copy.
        /// </summary>
        internal bool TryGetCachedPage(int pageIndex, out MemoryStream? stream)
        {
            // The copy is taken from the whole buffer, whatever position the cached stream has.
            if (_cache.TryGetValue(pageIndex, out var cached))
            {
                // Return a copy so the caller can dispose freely
                // without disrupting the cached instance.
                stream = new MemoryStream(cached.ToArray());
                stream.Position = 0;
                return true;
            }

            stream = null;
            return false;
        }

        /// <summary>
        /// Schedules warmup for the given pages. The velocity parameters are not used.
        /// </summary>
        internal void ScheduleWarmupDeferred(
            IReadOnlyList<int> viewportPages,
            int minIndex,
            int maxIndex,
            Func<int, Size> pageSize,
            double zoomFactor,
            int nearWindow = 2,
            Func<int, bool>? isViewportRenderingRequired = null,
            double velocityPixelsPerMs = 0,
            double velocityThreshold = 2.0)
        {
            ScheduleWarmup(viewportPages, minIndex, maxIndex, pageSize, zoomFactor, nearWindow, isViewportRenderingRequired);
        }

        /// <summary>
        /// Schedules warmup for viewport pages (high), near-visible pages (medium), and the rest (low).
        /// Pages within nearWindow of any viewport page are "near-visible" and get medium priority.
        /// </summary>
        /// <param name="viewportPages">Pages currently visible in the viewport.</param>
        /// <param name="minIndex">First page index to consider (inclusive).</param>
        /// <param name="maxIndex">Last page index to consider (inclusive).</param>
        /// <param name="pageSize">Callback to get the page size for a given page index.</param>
        /// <param name="zoomFactor">Current zoom factor.</param>
        /// <param name="nearWindow">Pages within this distance from any viewport page are "near" and get medium priority. Default is 2.</param>
        /// <param name="isViewportRenderingRequired">
        /// Callback to determine if a page requires viewport rendering.
        /// When true, the page is requested at zoom 0.25 instead of the current zoom factor.
        /// </param>
        internal void ScheduleWarmup(
            IReadOnlyList<int> viewportPages,
            int minIndex,
            int maxIndex,
            Func<int, Size> pageSize,
            double zoomFactor,
            int nearWindow = 2,
            Func<int, bool>? isViewportRenderingRequired = null)
        {
            if (viewportPages == null || viewportPages.Count == 0) return;
            // A new source is created only when the current one was cancelled, so every render in
            // flight shares the source that Unload cancels.
            if (_warmupCancellationSource.IsCancellationRequested)
                _warmupCancellationSource = new CancellationTokenSource();

            // Zoom factors above 1 are scaled by the page size multiplier.
            var warmupZoom = zoomFactor;
            // Only zoom above 1 is scaled. For example, zoom 2 with multiplier 1.5 gives 3, while
            // zoom 0.8 stays 0.8.
            if (zoomFactor > 1)
            {
                warmupZoom = zoomFactor * PageSizeMultiplier;
            }

            // Tier 1: Viewport pages
            foreach (var pageIndex in viewportPages)
            {
                // Pages that require viewport rendering are requested at low resolution
                var pageZoom = isViewportRenderingRequired?.Invoke(pageIndex) == true ? 0.25 : warmupZoom;
                // Viewport pages go first because EnqueueIfNeeded keeps only the first request for
                // a page. A page already queued at a lower tier keeps that tier and zoom.
                EnqueueIfNeeded(pageIndex, priority: 1, pageSize(pageIndex), pageZoom);
            }

            // Gives constant-time lookups in the two loops below. Duplicate viewport indices
            // collapse here.
            var viewportSet = new HashSet<int>(viewportPages);

            // Tier 2: Near-visible pages (closest to viewport)
            for (int pageIndex = minIndex; pageIndex <= maxIndex; pageIndex++)
            {
                if (viewportSet.Contains(pageIndex))
                    continue;

                var isNearVisible = false;
                foreach (var vpIndex in viewportPages)
                {
                    // For example, with nearWindow 2 and viewport page 5, pages 3 to 7 are near,
                    // and 5 itself was skipped above.
                    if (Math.Abs(pageIndex - vpIndex) <= nearWindow)
                    {
                        isNearVisible = true;
                        break;
                    }
                }

                if (isNearVisible)
                {
                    // Pages that require viewport rendering are requested at low resolution
                    var nearPageZoom = isViewportRenderingRequired?.Invoke(pageIndex) == true ? 0.25 : warmupZoom;
                    EnqueueIfNeeded(pageIndex, priority: 2, pageSize(pageIndex), nearPageZoom);
                }
            }

            // Tier 3: Remote pages
            for (int pageIndex = minIndex; pageIndex <= maxIndex; pageIndex++)
            {
                // This uses the same distance test as tier 2 but inverted, so each page in range
                // lands in exactly one tier.
                if (viewportSet.Contains(pageIndex))
                    continue;

                var isNear = false;
                foreach (var vpIndex in viewportPages)
                {
                    if (Math.Abs(pageIndex - vpIndex) <= nearWindow)
                    {
                        isNear = true;
                        break;
                    }
                }

                if (!isNear)
                {
                    // Pages that require viewport rendering are requested at low resolution
                    var remotePageZoom = isViewportRenderingRequired?.Invoke(pageIndex) == true ? 0.25 : warmupZoom;
                    EnqueueIfNeeded(pageIndex, priority: 3, pageSize(pageIndex), remotePageZoom);
                }
            }

            EnsureWorker();
        }

        /// <summary>
        /// Removes cached pages outside the specified range to control memory usage.
        /// </summary>
        internal void TrimOutsideRange(int minIndex, int maxIndex)
        {
            // ConcurrentDictionary allows removal while it is being enumerated, so no snapshot is
            // needed.
            foreach (var kvp in _cache)
            {
                var page = kvp.Key;
                if (page < minIndex || page > maxIndex)
                {
                    if (_cache.TryRemove(page, out var stream))
                    {
                        stream.Dispose();
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Enqueues a page for warmup if not already cached or in flight.
        /// </summary>
        private void EnqueueIfNeeded(int pageIndex, int priority, Size size, double zoomFactor)
        {
            if (_cache.ContainsKey(pageIndex))
                return;

            // The first caller to add the page queues it. The entry is removed when the render
            // finishes, or when the worker finds the page already cached.
            if (!_enqueued.TryAdd(pageIndex, 0))
                return;

            // Zoom is clamped to at least 1. For example, the 0.25 low-resolution request is
            // rendered at 1, and 0.8 is also rendered at 1.
            var request = new WarmupRequest(pageIndex, priority, size, Math.Max(1, zoomFactor));

            switch (priority)
            {
                case 1:
                    _highPriorityQueue.Enqueue(request);
                    break;
                case 2:
                    _mediumPriorityQueue.Enqueue(request);
                    break;
                // Any priority other than 1 or 2 goes to the low queue.
                default:
                    _lowPriorityQueue.Enqueue(request);
                    break;
            }
        }

        /// <summary>
        /// Processes warmup queues in priority order: viewport (1) → near (2) → remote (3).
        /// </summary>
        private async Task ProcessQueuesAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                if (!TryDequeue(out var req))
                {
                    // Polls every 50 ms while idle. On cancellation, Delay throws, so the task
                    // ends cancelled, and EnsureWorker treats it as dead.
                    await Task.Delay(50, ct);
                    continue;
                }

                // The page may have been cached since it was queued. Clearing its guard lets it be
                // queued again after a later trim.
                if (_cache.ContainsKey(req.PageIndex))
                {
                    _enqueued.TryRemove(req.PageIndex, out _);
                    continue;
                }

                // Wait for a free render slot before dispatching.
                await _concurrencyLimiter.WaitAsync(ct);

                // Fire and forget; the slot is released when the render completes
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // The current warmup source is read when this lambda runs, not when the
                        // request was queued.
                        await WarmupOneAsync(req, _warmupCancellationSource.Token).ConfigureAwait(false);
                    }
                    finally
                    {
                        // This runs even if the render throws or is cancelled, so the slot and the
                        // guard are always freed.
                        _enqueued.TryRemove(req.PageIndex, out _);
                        _concurrencyLimiter.Release();
                    }
                });
            }
        }

        /// <summary>
        /// Dequeues the next request using priority order: viewport (1) → near (2) → remote (3).
        /// </summary>
        private bool TryDequeue(out WarmupRequest req)
        {
            // Higher queues are always drained first. A low request waits while any high or medium
            // request is pending.
            if (_highPriorityQueue.TryDequeue(out req))
                return true;
            if (_mediumPriorityQueue.TryDequeue(out req))
                return true;
            if (_lowPriorityQueue.TryDequeue(out req))
                return true;

            req = default;
            return false;
        }

        /// <summary>
        /// Warms up a single page by requesting its image from the content manager and caching it.
        /// </summary>
        private async Task WarmupOneAsync(WarmupRequest req, CancellationToken ct)
        {
            // The cache is checked again because another render may have stored this page. The
            // manager can also be null after Unload.
            if (_cache.ContainsKey(req.PageIndex) || PdfPageContentManager == null)
            {
                return;
            }

            var src = await PdfPageContentManager
                .GetPageAsync(req.PageIndex, req.Size, req.ZoomFactor, ct)
                .ConfigureAwait(false);

            if (src == null)
                return;

            // Store the original MemoryStream directly — no copy needed.
            // TryGetCachedPage returns fresh copies to callers.
            if (src is MemoryStream ms)
            {
                // Readers rely on position 0, although TryGetCachedPage copies the whole buffer
                // anyway.
                if (ms.CanSeek) ms.Position = 0;
                _cache[req.PageIndex] = ms;
                PageCached?.Invoke(this, req.PageIndex);
            }
        }

        /// <summary>
        /// Cancels the queue processing.
        /// </summary>
        internal void CancelQueueProcess()
        {
            _workerCancellationSource.Cancel();
            // Clearing the field makes the next EnsureWorker start a new worker with a fresh
            // source.
            _worker = null;
        }

        /// <summary>
        /// Unloads all cached state without disposing the manager instance.
        /// Called on document switch so the viewer can reuse the same cache manager.
        /// </summary>
        internal void Unload()
        {
            CancelQueueProcess();

            // Cancels renders in flight before their cached streams are disposed below.
            _warmupCancellationSource.Cancel();
            _warmupCancellationSource.Dispose();
            _warmupCancellationSource = new CancellationTokenSource();

            foreach (var item in _cache)
            {
                item.Value.Dispose();
            }
            _cache.Clear();
            _enqueued.Clear();

            // Drain all priority queues so stale requests don't run against the new document
            while (_highPriorityQueue.TryDequeue(out _)) { }
            while (_mediumPriorityQueue.TryDequeue(out _)) { }
            while (_lowPriorityQueue.TryDequeue(out _)) { }

            // Allows SetContentManager to accept the next document's manager.
            PdfPageContentManager = null;
        }

        /// <summary>
        /// Dispose all streams
        /// </summary>
        internal void Dispose()
        {
            _workerCancellationSource.Cancel();
            _warmupCancellationSource.Cancel();
            _warmupCancellationSource.Dispose();

            foreach (var item in _cache)
            {
                item.Value.Dispose();
            }
            _cache.Clear();
            _enqueued.Clear();

            while (_highPriorityQueue.TryDequeue(out _)) { }
            while (_mediumPriorityQueue.TryDequeue(out _)) { }
            while (_lowPriorityQueue.TryDequeue(out _)) { }

            // Dispatched renders release this in their finally blocks, so it is disposed only
            // after the tokens are cancelled.
            _concurrencyLimiter.Dispose();

            // Drops all subscribers so none are called after disposal.
            PageCached = null;
            PdfPageContentManager = null;
            _worker = null;
        }
        #endregion

        #region NestedTypes
        /// <summary>
        /// Represents a warmup request for a specific PDF page.
        /// </summary>
        private readonly struct WarmupRequest
        {
            /// <summary>
            /// Gets the PDF page index.
            /// </summary>
            internal int PageIndex { get; }

            /// <summary>
            /// Gets the priority of this request (smaller value = higher priority).
            /// </summary>
            internal int Priority { get; }

            /// <summary>
            /// Gets the size of the PDF page.
            /// </summary>
            internal Size Size { get; }

            /// <summary>
            /// Gets the zoom factor used for rendering.
            /// </summary>
            internal double ZoomFactor { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="WarmupRequest"/> struct.
            /// </summary>
            /// <param name="pageIndex">The zero-based page index.</param>
            /// <param name="priority">The request priority.</param>
            /// <param name="size">The page size to render.</param>
            /// <param name="zoomFactor">The zoom factor used for rendering.</param>
            internal WarmupRequest(int pageIndex, int priority, Size size, double zoomFactor)
            {
                PageIndex = pageIndex;
                Priority = priority;
                Size = size;
                ZoomFactor = zoomFactor;
            }
        }
        #endregion
    }
}
