namespace PrinoVex.Models;

/// <summary>
/// The outcome of a command the user ran, such as a restore: whether it completed.
/// </summary>
public class ConsoleCommand
{
    public bool Completed { get; set; }
}
