/*
 * Wraps HTTP calls to a configured service: posting certificates, preparing and finishing a bulk
 * signature, and fetching a token link and token information. Each call joins its URL with
 * composeUrl. Apart from the token-link request, each sends a JSON Accept header and a bearer
 * token built from the Guid. Errors raised while sending or reading the response are caught and
 * reported in the returned TordalorResult. PrepareHashPayload turns a result's JSON payload into
 * Id/Hash pairs. The list overload of BulkSignatureFinish serializes Id/Signature pairs and then
 * calls the string overload. No state is shared between calls except the content-type constant.
 */
using System;
using System.Text.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;

namespace dalnotia
{
    public static class TordalorCaller
    {
        /// <summary>
        /// Serves as the Accept media type and the request body media type in every call that sets
        /// them.
        /// </summary>
        private static string content_type = "application/json";

        public static async Task<TordalorResult> PostCertificates(string conf_url, Guid token, string certificate)
        {
            // A fresh client is created on each call, so the headers added below apply only to
            // this request.
            var client = new HttpClient();
            var result = new TordalorResult();
            string url = composeUrl(conf_url, "/api/certificates");
            // The certificate is placed verbatim between quotes, so it must already be valid
            // inside a JSON string, such as plain Base64 text.
            string payload = $"{{\"Certificates\": [\"{certificate}\"]}}";
            var acceptHeader = new MediaTypeWithQualityHeaderValue(content_type);
            client.DefaultRequestHeaders.Accept.Add(acceptHeader);
            // Guid.ToString() yields the hyphenated 8-4-4-4-12 hex form, which becomes the bearer
            // token.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.ToString());
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = new StringContent(payload, Encoding.UTF8, content_type);
                var response = await client.SendAsync(request);
                // Set before the success check, so a non-2xx reply still reports its status name
                // (for example "NotFound") while Valid stays false and Payload stays empty.
                result.ResultCode = response.StatusCode.ToString();
                if (response.IsSuccessStatusCode)
                {
                    result.Payload = await response.Content.ReadAsStringAsync();
                    result.Valid = true;
                }
            }
            catch (Exception ex)
            {
                // Network failures and malformed URLs (the request constructor throws
                // UriFormatException) end up here, and the exception message replaces the status
                // name.
                result.ResultCode = ex.Message;
                result.Valid = false;
            }
            return result;
        }

        public static async Task<TordalorResult> BulkSignaturePrepare(string conf_url, Guid token, string thumbprint)
        {
            var client = new HttpClient();
            var result = new TordalorResult();
            string url = composeUrl(conf_url, "/api/bulk-signature/prepare");
            // The thumbprint is inserted verbatim as a JSON string value, with the same quoting
            // precondition as the certificate.
            string payload = $"{{\"Thumbprint\": \"{thumbprint}\"}}";
            var acceptHeader = new MediaTypeWithQualityHeaderValue(content_type);
            client.DefaultRequestHeaders.Accept.Add(acceptHeader);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.ToString());
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = new StringContent(payload, Encoding.UTF8, content_type);
                var response = await client.SendAsync(request);
                // A 409 Conflict is reported with a fixed Russian message about topping up the
                // balance instead of the status name. It is still not a success, so Valid stays
                // false.
                if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    result.ResultCode = "Требуется пополнить баланс";
                else
                    result.ResultCode = response.StatusCode.ToString();
                if (response.IsSuccessStatusCode)
                {
                    result.Payload = await response.Content.ReadAsStringAsync();
                    result.Valid = true;
                }
            }
            catch (Exception ex)
            {
                result.ResultCode = ex.Message;
                result.Valid = false;
            }
            return result;
        }

        /// <summary>
        /// The body is sent unchanged, so it must already be the JSON the endpoint expects; the
        /// list overload below builds such a body.
        /// </summary>
        public static async Task<TordalorResult> BulkSignatureFinish(string conf_url, Guid token, string payload)
        {
            var client = new HttpClient();
            var result = new TordalorResult();
            string url = composeUrl(conf_url, "/api/bulk-signature/finish");
            var acceptHeader = new MediaTypeWithQualityHeaderValue(content_type);
            client.DefaultRequestHeaders.Accept.Add(acceptHeader);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.ToString());
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = new StringContent(payload, Encoding.UTF8, content_type);
                var response = await client.SendAsync(request);
                result.ResultCode = response.StatusCode.ToString();
                if (response.IsSuccessStatusCode)
                {
                    result.Payload = await response.Content.ReadAsStringAsync();
                    result.Valid = true;
                }
            }
            catch (Exception ex)
            {
                result.ResultCode = ex.Message;
                result.Valid = false;
            }
            return result;
        }

        private static string composeUrl(string head, string tail)
        {
            string conf = head.EndsWith("/") ? head.Substring(0, head.Length - 1) : head;
            conf += tail;
            return conf;
        }

        public static List<HashPayload> PrepareHashPayload(TordalorResult src)
        {
            var result = new List<HashPayload>();
            // Read outside the try, so a null src throws. A null Payload is caught below, because
            // JsonDocument.Parse rejects it and an empty list comes back.
            string json = src.Payload;
            try
            {
                // Expects a top-level array of objects. A parse error, a non-array root, a
                // non-object element, or an Id/Hash value that is neither a string nor null stops
                // everything, and the list built so far is returned.
                JsonElement root = JsonDocument.Parse(json).RootElement;
                foreach (JsonElement element in root.EnumerateArray())
                {
                    string id = null;
                    string hash = null;
                    JsonElement.ObjectEnumerator it = element.EnumerateObject();
                    // Property names match case-sensitively, other names are ignored, and a
                    // repeated name keeps its last value.
                    foreach (JsonProperty prop in it)
                    {
                        switch (prop.Name)
                        {
                            case "Id":
                                id = prop.Value.GetString();
                                break;
                            case "Hash":
                                hash = prop.Value.GetString();
                                break;
                        }
                    }
                    // Entries with a missing, null or empty field are skipped silently; for
                    // example, {"Id":"a"} adds nothing.
                    if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(hash))
                        result.Add(new HashPayload(id, hash));
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        public static async Task<TordalorResult> BulkSignatureFinish(string conf_url, Guid token, List<SignaturePayload> payload)
        {
            // Builds the array by concatenation, so an empty list sends "[]" and two items send
            // [{"Id": "1","Signature": "s1"},{"Id": "2","Signature": "s2"}]. Ids and signatures
            // are inserted unescaped, and a null list throws at the foreach.
            string wrapped = "[";
            // Puts a comma before every item except the first.
            bool isNext = false;
            foreach (SignaturePayload sp in payload)
            {
                if (isNext)
                    wrapped += ",";
                wrapped += $"{{\"Id\": \"{sp.Id}\",\"Signature\": \"{sp.Signature}\"}}";
                isNext = true;
            }
            wrapped += "]";
            return await BulkSignatureFinish(conf_url, token, wrapped);
        }

        public static async Task<TordalorResult> RequestTokenLink(string service_url)
        {
            var client = new HttpClient();
            var result = new TordalorResult();
            // This is the only request here sent without Accept or Authorization headers.
            string url = composeUrl(service_url, "/api/auth");
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                var response = await client.SendAsync(request);
                result.ResultCode = response.StatusCode.ToString();
                if (response.IsSuccessStatusCode)
                {
                    result.Payload = await response.Content.ReadAsStringAsync();
                    result.Valid = true;
                }
            }
            catch (Exception ex)
            {
                result.ResultCode = ex.Message;
                result.Valid = false;
            }
            return result;
        }

        public static async Task<TordalorResult> RequestTokenInfo(string service_url, Guid token)
        {
            var client = new HttpClient();
            var result = new TordalorResult();
            // A GET request carrying the same bearer token as the POST calls.
            string url = composeUrl(service_url, "/api/user");
            var acceptHeader = new MediaTypeWithQualityHeaderValue(content_type);
            client.DefaultRequestHeaders.Accept.Add(acceptHeader);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.ToString());
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                var response = await client.SendAsync(request);
                result.ResultCode = response.StatusCode.ToString();
                if (response.IsSuccessStatusCode)
                {
                    result.Payload = await response.Content.ReadAsStringAsync();
                    result.Valid = true;
                }
            }
            catch (Exception ex)
            {
                result.ResultCode = ex.Message;
                result.Valid = false;
            }
            return result;
        }
    }
}
