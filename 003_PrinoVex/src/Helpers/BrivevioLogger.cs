using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers;

/// <summary>
/// Writes log lines of one category to the log file of its provider.
/// </summary>
internal partial class BrivevioLogger : ILogger
{
    string categoryName;
    private readonly BrivevioLoggerHelper _provider;

    public BrivevioLogger(string categoryName, BrivevioLoggerHelper provider)
    {
        this.categoryName = categoryName;
        _provider = provider;
    }

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel)) return;
        string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {categoryName}: {formatter(state, exception)}";
        if (exception != null) line += Environment.NewLine + exception;
        _provider.WriteLine(line);
    }
}

public partial class BrivevioLoggerHelper : ILoggerProvider, IDisposable
{
    private readonly string _filePath;
    private readonly object _fileLock = new();

    public BrivevioLoggerHelper(string filePath)
    {
        _filePath = filePath;
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
    }

    /// <summary>
    /// Each call builds a new logger; instances are never cached or shared per category.
    /// </summary>
    ILogger ILoggerProvider.CreateLogger(string categoryName)
    {
        return new BrivevioLogger(categoryName, this);
    }

    internal void WriteLine(string line)
    {
        // A line that can't be written (the log's folder gone) is dropped: logging never breaks
        // the work that logs.
        lock (_fileLock)
        {
            // One file a day, the date before the extension (BrivevioLog20261213.txt), as the log
            // backup (BrivevioFtp.BackupLog) reads it.
            string path = Path.Combine(Path.GetDirectoryName(_filePath)!, Path.GetFileNameWithoutExtension(_filePath) + DateTime.Now.ToString("yyyyMMdd") + Path.GetExtension(_filePath));
            try { File.AppendAllText(path, line + Environment.NewLine); }
            catch (IOException) { }
        }
    }

    public void Dispose() { }
}

public static class BrivevioLoggerExtensions
{
    /// <summary>
    /// Adds the file log (MauiProgram: Documents/Brivevio/Logging/BrivevioLog.txt, one file a day).
    /// </summary>
    public static ILoggingBuilder AddFile(this ILoggingBuilder builder, string filePath)
    {
        builder.AddProvider(new BrivevioLoggerHelper(filePath));
        return builder;
    }

    /// <summary>
    /// Logs a failure with its message (Engine's startup queue).
    /// </summary>
    public static void LogColor(this ILogger logger, Exception exception, object message)
    {
        logger.LogError(exception, "{Message}", message);
    }
}
