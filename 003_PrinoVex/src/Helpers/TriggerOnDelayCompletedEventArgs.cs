namespace PrinoVex.Helpers;

/// <summary>
/// What a page's handler of TriggerOnDelayCompleted receives: Completed is true once the delay ran out.
/// </summary>
public class TriggerOnDelayCompletedEventArgs : EventArgs
{
    public bool Completed { get; set; }
}
