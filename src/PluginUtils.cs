/*
 * Wraps PluginApi calls that take and return JSON strings. Requests are built by string
 * formatting, and responses are parsed with System.Text.Json into CertificateData, signature lists
 * or flags. Each public method that calls PluginApi catches exceptions and returns a fallback: an
 * empty list or string, null, or true for PincodeNeeded. Listing and single lookup both go through
 * DeserializeCertificateData. TryContainer and SignHashes pass the thumbprint and PIN to the
 * plugin to sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace dalnotia
{
    public static class PluginUtils
    {
        /// <summary>
        /// Получить список сертификатов из СКЗИ
        /// </summary>
        /// <param name="filter">Для фильтра используются поля Инн и Огрн</param>
        /// <returns></returns>
        public static List<CertificateData> GetCertificatesList(ClientData filter)
        {
            List<CertificateData> result = new List<CertificateData>();
            try
            {
                string resp = PluginApi.CertificatesList(filter.GetJson());
                if (!string.IsNullOrEmpty(resp))
                {
                    JsonDocument json = JsonDocument.Parse(resp);
                    // The response is read as an object whose property values are certificate
                    // objects; the property names are ignored.
                    JsonElement.ObjectEnumerator itemEnumerator = json.RootElement.EnumerateObject();
                    foreach (JsonProperty node in itemEnumerator)
                    {
                        // Entries that fail to deserialize come back null and are dropped.
                        CertificateData certData = DeserializeCertificateData(node.Value);
                        if (certData != null)
                        {
                            // При фильтрации отсекать ИП, при подписании ИП можно оставить
                            if (string.IsNullOrEmpty(filter.Ogrn) && (string.IsNullOrEmpty(filter.Ogrnip)))
                            {
                                // Any exception here, such as a null SubjectValues, reaches the
                                // outer catch. The list then returns only what was collected
                                // before it.
                                bool hasOgrn = certData.SubjectValues.TryGetValue("1.2.643.100.1", out string _);
                                bool hasOgrnip = certData.SubjectValues.TryGetValue("1.2.643.100.5", out string _);

                                if ((!hasOgrn && !hasOgrnip))
                                {
                                    result.Add(certData);
                                }
                            }
                            else
                            {
                                result.Add(certData);
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }

        private static CertificateData DeserializeCertificateData(JsonElement data)
        {
            CertificateData resData = new CertificateData();
            try
            {
                JsonElement.ObjectEnumerator itemEnumerator = data.EnumerateObject();
                // An empty object yields null instead of a blank CertificateData.
                if (itemEnumerator.Count() > 0)
                {
                    foreach (JsonProperty node in itemEnumerator)
                    {
                        string nodeName = node.Name;
                        JsonElement nodeValue = node.Value;
                        // Unknown property names are ignored. A non-string value or a failed parse
                        // in any handled field makes the whole result null.
                        switch (nodeName)
                        {
                            case "thumbprint":
                                resData.Thumbprint = nodeValue.GetString();
                                break;
                            case "serial":
                                resData.Serial = nodeValue.GetString();
                                break;
                            case "subject":
                                resData.Subject = DeserializeDN(nodeValue);
                                break;
                            case "raw_subject":
                                resData.SubjectValues = ValuesFromDN(nodeValue);
                                break;
                            case "issuer":
                                resData.Issuer = IssuerFromDN(nodeValue);
                                break;
                            case "validFrom":
                                // DateTime.Parse uses the current culture's formats.
                                resData.ValidFrom = DateTime.Parse(nodeValue.GetString());
                                break;
                            case "validTo":
                                resData.ValidTo = DateTime.Parse(nodeValue.GetString());
                                break;
                            case "container":
                                resData.Container = nodeValue.GetString();
                                break;
                            case "hardware":
                                // "hardware" must be a JSON string such as "true"; a JSON boolean
                                // makes GetString throw and the certificate is discarded.
                                resData.IsHardware = Boolean.Parse(nodeValue.GetString());
                                break;
                            case "reader":
                                resData.Reader = nodeValue.GetString();
                                break;
                        }
                    }
                }
                else
                {
                    resData = null;
                }
            }
            catch
            {
                resData = null;
            }
            return resData;
        }

        /// <summary>
        /// Joins pairs in order, for example {"CN":"A","O":"B"} gives "CN=A, O=B". A non-string
        /// value makes the result empty.
        /// </summary>
        private static string DeserializeDN(JsonElement data)
        {
            string result = "";
            try
            {
                JsonElement.ObjectEnumerator itemEnumerator = data.EnumerateObject();
                foreach (JsonProperty node in itemEnumerator)
                {
                    string nodeName = node.Name;
                    string nodeValue = node.Value.GetString();
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += ", ";
                    }
                    result += string.Format("{0}={1}", nodeName, nodeValue);
                }
            }
            catch
            {
                result = "";
            }
            return result;
        }

        private static Dictionary<string, string> ValuesFromDN(JsonElement data)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                JsonElement.ObjectEnumerator itemEnumerator = data.EnumerateObject();
                foreach (JsonProperty node in itemEnumerator)
                {
                    string nodeName = node.Name;
                    string nodeValue = node.Value.GetString();
                    // A duplicate name throws inside Add, and the catch returns the entries
                    // gathered before it.
                    result.Add(nodeName, nodeValue);
                }
            }
            catch { }
            return result;
        }

        private static string IssuerFromDN(JsonElement data)
        {
            string result = "";
            try
            {
                JsonElement.ObjectEnumerator itemEnumerator = data.EnumerateObject();
                foreach (JsonProperty node in itemEnumerator)
                {
                    string nodeName = node.Name;
                    string nodeValue = node.Value.GetString();
                    // The last CN wins; with no CN the result is an empty string.
                    if (nodeName == "CN")
                    {
                        result = nodeValue;
                    }
                }
            }
            catch
            {
                result = "";
            }
            return result;
        }

        public static string GetCertificateContent(string thumbprint)
        {
            string content = "";
            try
            {
                // Doubled braces are literal braces in string.Format, so thumbprint AB12 yields
                // {"thumbprint": "AB12"}.
                content = PluginApi.CertificateToBase64(string.Format("{{\"thumbprint\": \"{0}\"}}", thumbprint));
            }
            catch { }
            return content;
        }

        public static CertificateData FindCertificate(string thumbprint)
        {
            CertificateData result = null;
            try
            {
                // Null when the response is empty or unparsable, or when it does not deserialize
                // to a certificate.
                string resp = PluginApi.FindCertificate(string.Format("{{\"thumbprint\": \"{0}\"}}", thumbprint));
                if (!string.IsNullOrEmpty(resp))
                {
                    result = DeserializeCertificateData(JsonDocument.Parse(resp).RootElement);
                }
            }
            catch { }
            return result;
        }

        public static bool PincodeNeeded(string thumbprint)
        {
            // Defaults to requiring a PIN. Only a "valid" property holding the string "true"
            // clears it. A JSON boolean, a missing property or any exception keeps true, because
            // GetString or Boolean.Parse then throws.
            bool result = true;
            try
            {
                string resp = PluginApi.TryWithoutPin(string.Format("{{\"thumbprint\": \"{0}\"}}", thumbprint));
                if (!string.IsNullOrEmpty(resp))
                {
                    if (Boolean.Parse(FindJsonValue(JsonDocument.Parse(resp).RootElement, "valid")))
                    {
                        // Пин не нужен
                        result = false;
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Null when the key is absent. GetString throws for numbers, booleans and objects, so
        /// callers need their own catch.
        /// </summary>
        public static string FindJsonValue(JsonElement json, string key)
        {
            string result = null;
            JsonElement val = FindJsonElement(json, key);
            if (val.ValueKind != JsonValueKind.Undefined)
            {
                result = val.GetString();
            }
            return result;
        }

        /// <summary>
        /// Checks top-level properties only and returns the first match. EnumerateObject throws if
        /// json is not an object. The default JsonElement returned on a miss has ValueKind
        /// Undefined.
        /// </summary>
        public static JsonElement FindJsonElement(JsonElement json, string key)
        {
            JsonElement.ObjectEnumerator itemEnumerator = json.EnumerateObject();
            foreach (JsonProperty node in itemEnumerator)
            {
                if (node.NameEquals(key))
                {
                    return node.Value;
                }
            }
            return new JsonElement();
        }

        public static bool TryContainer(string thumbprint, string pin)
        {
            bool result = false;
            // Проверяем с помощью ГОСТ.принадлежность ключа данному сертификату
            string algorithm = "1.2.643.7.1.1.2.2";
            // A fixed four-byte buffer is hashed with the given algorithm and the hash is signed.
            // Success means a non-empty signature, which is then discarded.
            string data = Convert.ToBase64String(new byte[] { 0xde, 0xad, 0xbe, 0xef });
            try
            {
                string hash = PluginApi.ComputeHash(string.Format("{{\"algorithm\": \"{0}\",\"data\": \"{1}\"}}", algorithm, data));
                // A null PIN is sent as an empty string.
                string signature = PluginApi.SignHash(string.Format("{{\"hash\": \"{0}\",\"thumbprint\": \"{1}\",\"pin\": \"{2}\"}}", hash, thumbprint, pin ?? ""));
                if (!string.IsNullOrEmpty(signature))
                {
                    result = true;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// With two items the array becomes [{"id": "1","hash": "h1"},{"id": "2","hash": "h2"}]; an
        /// empty list gives []. Returns the plugin's raw response, or null if it throws, for
        /// PrepareSignaturePayload to parse.
        /// </summary>
        public static string SignHashes(ref List<HashPayload> payload, string thumbprint, string pin)
        {
            string signatures = null;
            string hashes = "[";
            bool isNext = false;
            foreach (HashPayload hp in payload)
            {
                if (isNext)
                {
                    hashes += ",";
                }
                hashes += string.Format("{{\"id\": \"{0}\",\"hash\": \"{1}\"}}", hp.id, hp.hash);
                isNext = true;
            }
            hashes += "]";
            try
            {
                signatures = PluginApi.SignHashArray(string.Format("{{\"hashes\": {0},\"thumbprint\": \"{1}\",\"pin\": \"{2}\"}}", hashes, thumbprint, pin ?? ""));
            }
            catch { }
            return signatures;
        }
        /// <summary>
        /// Expects {"signatures":[{"id":...,"sig":...}]}. Entries missing either field are skipped
        /// and other properties ignored. An exception midway keeps the entries already added.
        /// </summary>
        public static List<SignaturePayload> PrepareSignaturePayload(string src)
        {
            List<SignaturePayload> result = new List<SignaturePayload>();

            try
            {
                JsonDocument json = JsonDocument.Parse(src);
                JsonElement jsonSigs = FindJsonElement(json.RootElement, "signatures");
                if (jsonSigs.ValueKind == JsonValueKind.Array)
                {
                    JsonElement.ArrayEnumerator jsonEnum = jsonSigs.EnumerateArray();
                    foreach (JsonElement jsonSigObj in jsonEnum)
                    {
                        string id = null;
                        string sig = null;
                        JsonElement.ObjectEnumerator valEnum = jsonSigObj.EnumerateObject();
                        foreach (JsonProperty jsonSigProp in valEnum)
                        {
                            switch (jsonSigProp.Name)
                            {
                                case "id":
                                    id = jsonSigProp.Value.GetString();
                                    break;
                                case "sig":
                                    sig = jsonSigProp.Value.GetString();
                                    break;
                            }
                        }
                        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(sig))
                        {
                            result.Add(new SignaturePayload(id, sig));
                        }
                    }
                }
            }
            catch { }
            return result;
        }
    }
}
