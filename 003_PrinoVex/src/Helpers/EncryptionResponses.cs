namespace PrinoVex.Helpers
{
    /// <summary>
    /// The members callers read and write on the encryption responses (BrivevioSecurity,
    /// BrivevioCrypto, License), over the fields of Helpers/PrinoVex.cs; and the static set-up
    /// each type's static constructor runs, which starts its step table empty.
    /// </summary>
    public partial class FileEncryptionResponse
    {
        public bool Completed { get => success; set => success = value; }
        public string ErrorMessage { get => message; set => message = value; }
        public string Base64Salt { get => key; set => key = value; }
        public string Base64IV { get => iv; set => iv = value; }
        public string FileName { get => outputPath; set => outputPath = value; }
        public string CrcHash { get; set; }

        private static void VARFLAGFDEFAULTCOLLELEMsetException() => stepTable = [];
    }

    public partial class FileDecryptionResponse
    {
        public bool Completed { get => success; set => success = value; }
        public string ErrorMessage { get => message; set => message = value; }

        private static void setGuidgetDriveFormat() => stepTable = [];
    }

    public partial class StringEncryptionResponse
    {
        public bool Completed { get => success; set => success = value; }
        public string ErrorMessage { get => message; set => message = value; }
        public string Data { get => encryptedText; set => encryptedText = value; }
        public string Base64Salt { get => key; set => key = value; }
        public string Base64IV { get => iv; set => iv = value; }
        public string PlainTextData { get; set; }

        private static void setMonitoringIsEnabledTypeRepresentsComType() => stepTable = [];
    }

    public partial class StringDecryptionResponse
    {
        private static void SetLocalSignatureIsInitOnly() => stepTable = [];
    }

    internal static partial class EmailHelper
    {
        private static void LogAlwaysCursorLeft() => stepTable = [];
    }

    internal partial class Encryption
    {
        private static void TypeHandleGetFileSystemEntries() => stepTable = [];

        /// <summary>
        /// One byte per character, through the steps StringToBytesStart/Step/Return.
        /// </summary>
        private static byte[] GetBytes(string text)
        {
            int state = 0, exit = 0, handler = 0, index = 0;
            byte[] bytes = null;
            StringToBytesStart(ref state, ref exit, ref handler, ref bytes, ref index, text);
            while (index < text.Length)
                StringToBytesStep(ref state, ref exit, ref handler, ref bytes, ref index, text);
            return StringToBytesReturn(ref state, ref exit, ref handler, ref bytes, ref index, text);
        }

        /// <summary>
        /// One character per byte, through the steps BytesToStringStart/Step/Return.
        /// </summary>
        private static string GetString(byte[] bytes)
        {
            int state = 0, exit = 0, handler = 0, index = 0;
            string text = null;
            char character = default;
            BytesToStringStart(ref state, ref exit, ref handler, ref text, ref index, ref character, bytes);
            while (index < bytes.Length)
                BytesToStringStep(ref state, ref exit, ref handler, ref text, ref index, ref character, bytes);
            return BytesToStringReturn(ref state, ref exit, ref handler, ref text, ref index, ref character, bytes);
        }
    }
}
