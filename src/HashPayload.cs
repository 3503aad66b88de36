/*
 * Pairs an identifier with a hash string; SignHashes formats lists of these as JSON.
 */
namespace dalnotia
{
    public class HashPayload
    {
        public string id { get; set; }
        public string hash { get; set; }
        public HashPayload(string _id, string _hash)
        {
            id = _id;
            hash = _hash;
        }
    }
}
