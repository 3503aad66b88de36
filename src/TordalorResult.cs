/*
 * Outcome holder for the HTTP calls, starting invalid with code "Undefined" and an empty payload.
 */
namespace dalnotia
{
    public class TordalorResult
    {
        public bool Valid { get; set; }
        public string ResultCode { get; set; }
        public string Payload { get; set; }

        public TordalorResult()
        {
            Valid = false;
            ResultCode = "Undefined";
            Payload = "";
        }
    }
}
