namespace PrinoVex.Core
{
    /// <summary>
    /// The connection to the place the backups go: the Backup folder in Documents/Brivevio, made
    /// when missing.
    /// </summary>
    internal class LaptopCommunication
    {
        public Task<bool> Connect(bool silent, bool backupLocation, string purpose) =>
            Task.FromResult(Directory.CreateDirectory(Path.Combine(Engine.GetBrivevioPath, "Backup")).Exists);
    }
}
