namespace PrinoVex.Core
{
    /// <summary>
    /// The startup calls the engine takes from its message queue (Engine.ProcessStartupQueueOnMessageReceived).
    /// </summary>
    public enum MethodCall
    {
        StartScreenInitialized
    }

    public enum ProcessResult
    {
        Success,
        Failed
    }

    /// <summary>
    /// One startup call placed on the message queue with Engine.AddQueueMessage.
    /// </summary>
    public class Message
    {
        public MethodCall Method { get; set; }

        public ProcessResult ProcessResult { get; set; }
    }
}
