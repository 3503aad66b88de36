/*
 * Plain holder of one certificate's description, filled elsewhere and read by CertificateControl
 * and ClientConfigForm.
 */
using System;
using System.Collections.Generic;

namespace dalnotia
{
    public class CertificateData
    {
        public string Thumbprint { get; set; }
        public string Serial { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string Container { get; set; }
        public string Reader { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public bool IsHardware {  get; set; }
        /// <summary>
        /// Keyed by attribute OID strings, which is how CertificateControl looks the values up.
        /// </summary>
        public Dictionary<string, string> SubjectValues { get; set; }
        public bool Invalid { get; set; }
    }
}
