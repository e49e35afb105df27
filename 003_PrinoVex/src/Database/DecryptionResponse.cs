/*
 * Holds a decryption result: a payload string under two property names, a body string, and two
 * separate flags.
 */
namespace PrinoVex.Database
{
    public class DecryptionResponse
    {
        private bool _deserialized;
        private string _body;
        private string _data;

        public bool deserialized { get { return _deserialized; } set { _deserialized = value; } }
        public string body { get { return _body; } set { _body = value; } }
        public string data { get { return _data; } set { _data = value; } }

        public bool Completed { get; set; }
        /// <summary>
        /// Data and data share _data, so setting either changes both.
        /// </summary>
        public string Data { get => _data; set => _data = value; }
    }
}
