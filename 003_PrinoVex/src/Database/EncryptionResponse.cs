/*
 * Holds an encryption result: the payload, salt, IV, a password hash, a format version and two
 * flags. These are all plain strings and values with no checks.
 */
namespace PrinoVex.Database
{
    public class EncryptionResponse
    {

        /// <summary>
        /// not_defined is the first member and so the default, so a new instance reports
        /// not_defined until version is set.
        /// </summary>
        public enum eVersion
        {
            not_defined,
            Version1
        }

        private string _data;

        private eVersion _version;
        private bool _deserialized;
        private string _password_hash;
        private string _salt;
        private string _iv;

        public string salt { get { return _salt; } set { _salt = value; } }
        public bool deserialized { get { return _deserialized; } set {  _deserialized = value; } }
        public string password_hash {  get { return _password_hash; } set {  _password_hash = value; } }
        public string data { get { return _data; } set {  _data = value; } }
        public eVersion version  { get { return _version; } set {  _version = value; } }
        public string iv { get { return _iv; } set { _iv = value; } }

        /// <summary>
        /// The same values under the names DbSecurity writes and reads.
        /// </summary>
        public bool Completed { get; set; }
        public string Data { get => _data; set => _data = value; }
        /// <summary>
        /// Base64Salt and Base64IV share _salt and _iv with salt and iv, so either name reads and
        /// writes the same string. Nothing here checks that the text is Base64.
        /// </summary>
        public string Base64Salt { get => _salt; set => _salt = value; }
        public string Base64IV { get => _iv; set => _iv = value; }
    }

}
