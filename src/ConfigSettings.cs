/*
 * Loads and saves the application configuration under a per-user registry key: URL, interval,
 * autostart and one subkey per client GUID. The per-client values are delegated to
 * CertificateSettings. Valid records that the top-level values were read or written. CanStart
 * additionally requires at least one client. SaveSettings deletes and rewrites the whole client
 * subtree, so Clients must hold every client to keep.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace dalnotia
{
    public class ConfigSettings
    {
        /// <summary>
        /// Null until ReadSettings finds the client subkey, or until the caller assigns it.
        /// </summary>
        public Dictionary<Guid, CertificateSettings> Clients;

        public string Url;
        /// <summary>
        /// The default of 60 remains when no interval has been read successfully.
        /// </summary>
        public int Interval = 60;
        public bool Autostart;
        public bool Valid;
        public bool CanStart;

        public bool ReadSettings()
        {
            bool res = false;
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ConfigConstants.RegistryPath);
            if (key != null)
            {
                RegistryKey certs = key.OpenSubKey(ConfigConstants.ClientSettings);
                if (certs != null)
                {
                    Clients = new Dictionary<Guid, CertificateSettings>();
                    foreach (string subKeyName in certs.GetSubKeyNames())
                    {
                        Guid clientGuid;
                        // Subkeys whose names are not GUIDs are skipped, as are clients whose
                        // values fail to read.
                        if (Guid.TryParse(subKeyName, out clientGuid))
                        {
                            CertificateSettings certificateSettings = new CertificateSettings();
                            if (certificateSettings.ReadSettings(certs, subKeyName))
                            {
                                Clients.Add(clientGuid, certificateSettings);
                            }
                        }
                    }
                    // CanStart is set here only when at least one client loaded.
                    if (Clients.Count > 0)
                    {
                        CanStart = true;
                    }
                    certs.Close();
                }

                // Any missing or unparsable top-level value fails the whole read and clears
                // CanStart, even if clients loaded. Values assigned before the failing one keep
                // their new contents.
                try
                {
                    Url = key.GetValue("Url").ToString();
                    Interval = Int32.Parse(key.GetValue("Interval").ToString());
                    Autostart = Boolean.Parse(key.GetValue("Autostart").ToString());
                    Valid = true;
                    res = true;
                }
                catch
                {
                    CanStart = false;
                }
                key.Close();
            }
            return res;
        }

        public bool SaveSettings()
        {
            bool res = false;
            RegistryKey key = Registry.CurrentUser.CreateSubKey(ConfigConstants.RegistryPath);
            if (key != null)
            {
                try
                {
                    // Throws when the subtree does not exist yet, for example on the first save;
                    // that case is ignored.
                    key.DeleteSubKeyTree(ConfigConstants.ClientSettings);
                }
                catch { }
                if (Clients != null)
                {
                    RegistryKey certs = key.CreateSubKey(ConfigConstants.ClientSettings);
                    foreach (KeyValuePair<Guid, CertificateSettings> clientSettings in Clients)
                    {
                        Guid clientKey = clientSettings.Key;
                        clientSettings.Value.SaveSettings(certs, clientKey.ToString());
                    }
                    certs.Close();
                }

                try
                {
                    key.SetValue("Url", Url);
                    // Interval is written as a registry integer and Autostart as a string.
                    // ReadSettings converts both through ToString, so both load back.
                    key.SetValue("Interval", Interval);
                    key.SetValue("Autostart", Autostart.ToString());
                    Valid = true;
                    res = true;
                    // CanStart is only ever set to true here; an empty Clients leaves its earlier
                    // value.
                    if ((Clients != null) && (Clients.Count > 0))
                    {
                        CanStart = true;
                    }
                }
                catch { }
                key.Close();
            }
            return res;
        }
    }
}
