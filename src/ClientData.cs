/*
 * Parses a client payload from JSON into SNILS, OGRN and OGRNIP strings, drops any value of the
 * wrong length, and can write them back as JSON.
 */
using System.Text.Json;


namespace dalnotia
{
    public class ClientData
    {
        public string Snils;
        public string Ogrn;
        public string Ogrnip;

        /// <summary>
        /// Values are trimmed before the length check, so " 12345678901 " is kept as an
        /// 11-character SNILS while a 12-character one becomes null. Malformed JSON throws from
        /// Parse.
        /// </summary>
        public void Load(string payload)
        {
            using (var doc = JsonDocument.Parse(payload))
            {
                Snils = PluginUtils.FindJsonValue(doc.RootElement, "Snils")?.Trim();
                Ogrn = PluginUtils.FindJsonValue(doc.RootElement, "Ogrn")?.Trim();
                Ogrnip = PluginUtils.FindJsonValue(doc.RootElement, "Ogrnip")?.Trim();
            }
            if (!string.IsNullOrEmpty(Ogrn) && Ogrn.Length != 13)
            {
                //incorrect ogrn
                Ogrn = null;
            }
            if (!string.IsNullOrEmpty(Ogrnip) && Ogrnip.Length != 15)
            {
                //incorrect ogrnip
                Ogrnip = null;
            }
            if (!string.IsNullOrEmpty(Snils) && Snils.Length != 11)
            {
                //incorrect snils
                Snils = null;
            }
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Snils);
        }

        public string GetJson()
        {
            // Null fields are written as empty strings, and the keys are lower-case.
            return string.Format(@"{{""snils"": ""{0}"",""ogrn"": ""{1}"",""ogrnip"": ""{2}""}}", Snils ?? "", Ogrn ?? "", Ogrnip ?? "");
        }

    }
}
