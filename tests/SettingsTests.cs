/*
 * Round-trips ConfigSettings through the current user's registry key. The assembly attribute below
 * turns off parallel runs for every test class, because the tests share that key and the day's log
 * file.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dalnotia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsAreReadBackAndNonGuidClientsSkipped()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var saved = new ConfigSettings
            {
                Url = "http://127.0.0.1:1/",
                Interval = 45,
                Autostart = true,
                Clients = new Dictionary<Guid, CertificateSettings>
                {
                    [first] = new CertificateSettings { Thumbprint = "AA01", IsHardware = false },
                    [second] = new CertificateSettings { Thumbprint = "BB02", IsHardware = true },
                }
            };
            Assert.True(saved.SaveSettings());
            // A client saved by hand under a name that is not a GUID must be skipped on reading,
            // which leaves only the two saved clients.
            RegistryKey clients = Registry.CurrentUser.CreateSubKey(ConfigConstants.RegistryPath + "\\" + ConfigConstants.ClientSettings);
            new CertificateSettings { Thumbprint = "CC03" }.SaveSettings(clients, "not-a-guid");

            var read = new ConfigSettings();
            Assert.True(read.ReadSettings());
            // Both Valid and CanStart must hold for these settings once they are read back.
            Assert.True(read.Valid && read.CanStart);
            Assert.Equal(("http://127.0.0.1:1/", 45, true), (read.Url, read.Interval, read.Autostart));
            Assert.Equal(new SortedSet<Guid> { first, second }, new SortedSet<Guid>(read.Clients.Keys));
            Assert.Equal(("BB02", true), (read.Clients[second].Thumbprint, read.Clients[second].IsHardware));
        }
    }
}
