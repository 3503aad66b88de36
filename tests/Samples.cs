using System;
using System.Linq;

namespace dalnotia.Tests
{
    /// <summary>
    /// The sample clients of stubs/portal-data.json and their certificates in the sample store
    /// (stubs/make-store.sh), found through the plugin as the program finds them.
    /// </summary>
    static class Samples
    {
        public static readonly string PortalUrl = "http://127.0.0.1:" + Environment.GetEnvironmentVariable("PORTAL_PORT");

        public static readonly Guid OrgToken = Guid.Parse("c3130d78-3789-4c66-9e52-406333d0a3fb");
        public static readonly Guid IpToken = Guid.Parse("5d3ce9d4-a835-48ac-bbad-b61b01eebdc5");
        public static readonly Guid PersonToken = Guid.Parse("5b10f53c-c83d-4424-ae33-3a105bf6d1d7");

        public static ClientData Org => new ClientData { Snils = "11223344595", Ogrn = "1027700132195" };
        public static ClientData Ip => new ClientData { Snils = "22334455667", Ogrnip = "304500116000157" };
        public static ClientData Person => new ClientData { Snils = "11223344595" };

        /// <summary>The certificate of the named container, e.g. "org-pin".</summary>
        public static CertificateData Certificate(string container)
        {
            return PluginUtils.GetCertificatesList(Org).Concat(PluginUtils.GetCertificatesList(Ip))
                .Concat(PluginUtils.GetCertificatesList(Person)).Single(c => c.Container == container);
        }
    }
}
