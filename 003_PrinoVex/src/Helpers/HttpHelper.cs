/*
 * Downloads files over HTTP to local paths, asking caches not to serve stored copies.
 * DownloadFilesAsync2 starts one DownloadFileAsync per dictionary entry on a background task and
 * returns at once. That task waits for all downloads and then sets DownloadCompleted, which
 * callers poll. Errors in a single download are logged and swallowed there.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers;

internal class HttpHelper
{
    private readonly ILogger<HttpHelper> _logger;
    private bool _DownloadCompleted;
    public void DownloadFilesAsync2(Dictionary<string, string> sourceDestinationList, CancellationToken token)
    {
        // Reset before the background task starts, so a poll right after this call sees false.
        DownloadCompleted = false;
        Task.Run(() =>
        {
            var downloadTasks = new List<Task>();

            foreach (var entry in sourceDestinationList)
            {
                // Key is the URL and Value the destination path; each download starts at once and
                // runs concurrently with the others.
                downloadTasks.Add(DownloadFileAsync(entry.Key, entry.Value, token));
            }

            try
            {
                // Throws OperationCanceledException if the token is cancelled; download errors are
                // caught inside each task, so they don't surface here.
                Task.WaitAll(downloadTasks.ToArray(), token);
            }
            catch (Exception ex)
            {
                Debugger.Break();
            }
            finally
            {
                // Runs after cancellation too, so true means waiting ended, not that every file
                // arrived.
                DownloadCompleted = true;
            }
        });
    }
    public async Task DownloadFileAsync(string url, string destinationPath, CancellationToken token)
    {
        HttpClient? client = new HttpClient();

        try
        {
            try
            {
                client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true,
                    MustRevalidate = true,
                    MaxAge = TimeSpan.FromHours(1) // anpassbar
                };
                client.DefaultRequestHeaders.TryAddWithoutValidation("Pragma", "no-cache");
                client.DefaultRequestHeaders.CacheControl.NoCache = true;
                client.DefaultRequestHeaders.CacheControl.Private = true;
                client.DefaultRequestHeaders.CacheControl.NoStore = true;
                HttpResponseMessage response = await client.GetAsync(url, token);
                // A non-success status throws here, before any file is created.
                response.EnsureSuccessStatusCode();
                // FileMode.Create overwrites an existing file at this path.
                using (FileStream fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await response.Content.CopyToAsync(fileStream);
                }
                client = null;
                _logger.LogInformation("Successfully downloaded file from\r\n\t\t{url}\r\n\t\t to\r\n\t\t{destinationPath}",
                    url, destinationPath);
            }
            catch (Exception ex)
            {
                // Cancellation lands here as well; nothing is rethrown, so the returned task
                // completes normally.
                _logger.LogError(ex, "Error downloading file from\r\n\t\t{url}\r\n\t\t to\r\n\t\t{destinationPath}",
                    url, destinationPath);
                Debugger.Break();
            }
        }
        finally
        {
            client?.Dispose();
        }
    }

    public bool DownloadCompleted
    {
        get => _DownloadCompleted;
        private set => _DownloadCompleted = value;
    }
}
