using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers;

internal partial class BrivevioLogger : ILogger
{
    string categoryName;
}

public partial class BrivevioLoggerHelper : ILoggerProvider, IDisposable
{
    /// <summary>
    /// Each call builds a new logger; instances are never cached or shared per category.
    /// </summary>
    ILogger ILoggerProvider.CreateLogger(string categoryName)
    {
        return new BrivevioLogger(categoryName);
    }
}
