namespace PrinoVex.Send.Models
{
    /// <summary>
    /// Holds the file name, the path and the content of one queued attachment.
    /// </summary>
    public class QueueAttachementModel
    {
        public string FileName { get; set; }

        public string Path { get; set; }

        /// <summary>The file's content, Base64 encoded.</summary>
        public string BinaryData { get; set; }
    }
}
