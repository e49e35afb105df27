namespace PrinoVex.Common
{
    /// <summary>
    /// The busy indicator's text and state, as Engine.RaiseStartBusyIndicator passes them.
    /// </summary>
    public class BrivevioEventArgs : EventArgs
    {
        public string Message { get; set; } = string.Empty;

        public bool State { get; set; }
    }
}
