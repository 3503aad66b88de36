/*
 * Checks PluginUtils against the sample certificate store: filtering certificates by a client's
 * identifiers, finding one by thumbprint, PIN checks on containers, and signing hashes into one
 * signature per document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace dalnotia.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PersonFilterDropsOrganisationCertificatesAndOrganisationFilterKeepsItsOwn()
        {
            // Person and Org share the SNILS 11223344595, yet the person filter gives only
            // person-expired, so the organisation's certificates are left out.
            List<CertificateData> person = PluginUtils.GetCertificatesList(Samples.Person);
            Assert.Equal(new[] { "person-expired" }, person.Select(c => c.Container));

            List<CertificateData> org = PluginUtils.GetCertificatesList(Samples.Org);
            Assert.Equal(new[] { "org-nopin", "org-pin", "org-token" }, org.Select(c => c.Container).OrderBy(n => n));
            // The subject attribute 1.2.643.100.1 holds Org's Ogrn value on each of its three
            // certificates.
            Assert.All(org, c => Assert.Equal("1027700132195", c.SubjectValues["1.2.643.100.1"]));
        }

        [Fact]
        public void FindCertificateReadsTheHardwareContainer()
        {
            string thumbprint = Samples.Certificate("org-token").Thumbprint;

            CertificateData found = PluginUtils.FindCertificate(thumbprint);

            Assert.Equal(thumbprint, found.Thumbprint);
            Assert.True(found.IsHardware);
            Assert.Equal("Rutoken_0", found.Reader);
            Assert.Equal("Тестовый УЦ", found.Issuer);
            // The subject attribute 1.2.643.100.3 holds Org's Snils value.
            Assert.Equal("11223344595", found.SubjectValues["1.2.643.100.3"]);
            Assert.Contains("CN=ООО \"Ромашка\"", found.Subject);
            Assert.Equal(new DateTime(2035, 12, 31), found.ValidTo.ToUniversalTime());
            Assert.True(TordalorApplicationContext.CheckValidityPeriod(found));
            // An unknown thumbprint gives null rather than an exception.
            Assert.Null(PluginUtils.FindCertificate("0000"));
        }

        [Fact]
        public void PinIsNeededOnlyForAContainerWithOneAndOnlyTheRightOneOpensIt()
        {
            Assert.False(PluginUtils.PincodeNeeded(Samples.Certificate("org-nopin").Thumbprint));
            string withPin = Samples.Certificate("org-pin").Thumbprint;
            Assert.True(PluginUtils.PincodeNeeded(withPin));

            // Only 1234 opens org-pin; a wrong PIN gives false, not an exception.
            Assert.True(PluginUtils.TryContainer(withPin, "1234"));
            Assert.False(PluginUtils.TryContainer(withPin, "4321"));
        }

        [Fact]
        public void SignedHashesGiveOneSignaturePerId()
        {
            var payload = new List<HashPayload>
            {
                new HashPayload("doc-1", Convert.ToBase64String(new byte[32])),
                new HashPayload("doc-2", Convert.ToBase64String(Enumerable.Repeat((byte)7, 32).ToArray())),
            };

            // Two 32-byte hashes, one all zeros and one all sevens, come back as one non-empty
            // base64 signature each, in payload order. With a null PIN the result is an empty
            // string.
            string signatures = PluginUtils.SignHashes(ref payload, Samples.Certificate("org-pin").Thumbprint, "1234");
            List<SignaturePayload> result = PluginUtils.PrepareSignaturePayload(signatures);

            Assert.Equal(new[] { "doc-1", "doc-2" }, result.Select(s => s.Id));
            Assert.All(result, s => Assert.NotEmpty(Convert.FromBase64String(s.Signature)));
            Assert.Empty(PluginUtils.SignHashes(ref payload, Samples.Certificate("org-pin").Thumbprint, null));
        }
    }
}
