namespace QBSearchIndexer
{
    /// <summary>
    /// Holds a key and IV exactly as passed; nothing here checks or converts them.
    /// </summary>
    public class SecurityDataDoc
    {
        /// <summary>
        /// this is used to cache the key from db to be used for enc/dec
        /// </summary>
        public string key=string.Empty;

        /// <summary>
        /// this is used to the IV from db
        /// </summary>
        public string IV=string.Empty;

        public SecurityDataDoc(string key , string IV)
        {
            this.key = key;
            this.IV = IV;
        }
    }
}
