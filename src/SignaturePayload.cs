/*
 * Pairs a document identifier with its signature, as built from a signing result and sent back to
 * the server.
 */
namespace dalnotia
{
    public class SignaturePayload
    {
        public string Id { get; set; }
        public string Signature { get; set; }

        public SignaturePayload(string _id, string _sig)
        {
            this.Id = _id;
            this.Signature = _sig;
        }
    }
}
