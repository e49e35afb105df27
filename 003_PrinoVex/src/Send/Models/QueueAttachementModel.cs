namespace PrinoVex.Send.Models
{
    /// <summary>
    /// Holds the file name and the path of one queued attachment.
    /// </summary>
    public class QueueAttachementModel
    {
        public string FileName { get; set; }

        public string Path { get; set; }
    }
}
