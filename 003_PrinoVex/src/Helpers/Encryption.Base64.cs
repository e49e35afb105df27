namespace PrinoVex.Helpers
{
    internal partial class Encryption
    {
        /// <summary>
        /// The text a Base64 string holds, one character per byte, through the steps
        /// DecodeEnterTry/DecodeBase64/DecodeReturn; text that is not Base64 gives an empty string
        /// (DecodeReturnEmpty).
        /// </summary>
        public static string Decrypt(string encoded)
        {
            int state = 0, exit = 0, handler = 0;
            string decoded = null;
            DecodeEnterTry(ref state, ref exit, ref handler, null, ref decoded, encoded);
            try
            {
                DecodeBase64(ref state, ref exit, ref handler, null, ref decoded, encoded);
            }
            catch (FormatException exception)
            {
                return DecodeReturnEmpty(ref state, ref exit, ref handler, exception, ref decoded, encoded);
            }
            return DecodeReturn(ref state, ref exit, ref handler, null, ref decoded, encoded);
        }
    }
}
