/*
 * Calls TordalorCaller against the sample portal at Samples.PortalUrl and checks how the replies
 * become TordalorResult values. It covers the token link, client identifiers loaded into
 * ClientData, the prepare, sign and finish cycle for waiting documents, and failures that carry
 * their reason in ResultCode.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace dalnotia.Tests
{
    public class PortalTests
    {
        [Fact]
        public async Task TokenLinkIsAnHttpUrlOnTheSameServer()
        {
            // The base URL is given with a trailing slash; the link found under "Url" in the
            // payload must begin with the same scheme, host and port.
            TordalorResult result = await TordalorCaller.RequestTokenLink(Samples.PortalUrl + "/");

            string url = PluginUtils.FindJsonValue(JsonDocument.Parse(result.Payload).RootElement, "Url");
            Assert.StartsWith(Samples.PortalUrl + "/", url);
        }

        [Fact]
        public async Task TokenInfoLoadsTheClientsIdentifiers()
        {
            TordalorResult result = await TordalorCaller.RequestTokenInfo(Samples.PortalUrl, Samples.IpToken);
            var client = new ClientData();
            client.Load(result.Payload);

            Assert.True(client.IsValid());
            // The IP client has a SNILS and an OGRNIP but an empty OGRN.
            Assert.Equal(("22334455667", "", "304500116000157"), (client.Snils, client.Ogrn, client.Ogrnip));
        }

        [Fact]
        public void ClientDataDropsIdentifiersOfTheWrongLength()
        {
            var client = new ClientData();
            // Each value has the wrong digit count. The SNILS has 10 digits between spaces against
            // the 11 of valid ones, the OGRN 14 against 13, and the OGRNIP 14 against 15, so all
            // three become null.
            client.Load("{\"Snils\": \" 1234567890 \", \"Ogrn\": \"10277001321950\", \"Ogrnip\": \"30450011600015\"}");

            Assert.False(client.IsValid());
            Assert.Equal((null, null, null), (client.Snils, client.Ogrn, client.Ogrnip));
        }

        [Fact]
        public async Task PreparedDocumentsAreFinishedOnceSigned()
        {
            // Certificates are posted before preparing. Once org-1 and org-2 are finished with a
            // fixed base64 signature, a second prepare returns no hashes.
            Assert.True((await TordalorCaller.PostCertificates(Samples.PortalUrl, Samples.OrgToken, "MIIB")).Valid);
            TordalorResult prepared = await TordalorCaller.BulkSignaturePrepare(Samples.PortalUrl, Samples.OrgToken, "AA01");
            var hashes = TordalorCaller.PrepareHashPayload(prepared);
            Assert.Equal(new[] { "org-1", "org-2" }, hashes.Select(h => h.id));

            var signatures = hashes.Select(h => new SignaturePayload(h.id, "c2lnbmF0dXJl")).ToList();
            Assert.True((await TordalorCaller.BulkSignatureFinish(Samples.PortalUrl, Samples.OrgToken, signatures)).Valid);

            prepared = await TordalorCaller.BulkSignaturePrepare(Samples.PortalUrl, Samples.OrgToken, "AA01");
            Assert.Empty(TordalorCaller.PrepareHashPayload(prepared));
        }

        [Fact]
        public async Task FailedCallsAreInvalidWithTheirReason()
        {
            // The person client has documents but no balance, and an unknown token is Unauthorized
            // with an empty payload. A loopback port where the test expects no server gives an
            // invalid result whose code is other than Undefined.
            TordalorResult noBalance = await TordalorCaller.BulkSignaturePrepare(Samples.PortalUrl, Samples.PersonToken, "AA01");
            Assert.Equal((false, "Требуется пополнить баланс"), (noBalance.Valid, noBalance.ResultCode));

            TordalorResult unknown = await TordalorCaller.RequestTokenInfo(Samples.PortalUrl, Guid.NewGuid());
            Assert.Equal((false, "Unauthorized", ""), (unknown.Valid, unknown.ResultCode, unknown.Payload));

            TordalorResult noServer = await TordalorCaller.PostCertificates("http://127.0.0.1:9", Samples.OrgToken, "MIIB");
            Assert.False(noServer.Valid);
            Assert.NotEqual("Undefined", noServer.ResultCode);
        }
    }
}
