/*
 * Stores one client's certificate choice, a thumbprint and a hardware flag, as string values under
 * a named registry subkey and reads it back. Each call opens or creates its own subkey and closes
 * it before returning. Failures are reported only through the boolean result.
 */
using System;
using Microsoft.Win32;

namespace dalnotia
{
    public class CertificateSettings
    {
        public string Thumbprint;
        public bool IsHardware;

        public bool ReadSettings(RegistryKey key, string token)
        {
            bool res = false;
            RegistryKey clientkey = key.OpenSubKey(token);
            if (clientkey != null)
            {
                try
                {
                    // A missing value makes GetValue return null, so ToString throws and the catch
                    // returns false. If only IsHardware fails, Thumbprint has already been
                    // assigned.
                    Thumbprint = clientkey.GetValue("Thumbprint").ToString();
                    IsHardware = Boolean.Parse(clientkey.GetValue("IsHardware").ToString());
                    res = true;
                }
                catch { }
                clientkey.Close();
            }
            return res;
        }

        public bool SaveSettings(RegistryKey key, string token)
        {
            bool res = false;
            RegistryKey clientkey = key.CreateSubKey(token);
            if (clientkey != null)
            {
                try
                {
                    clientkey.SetValue("Thumbprint", Thumbprint);
                    // The flag is written as "True" or "False", which Boolean.Parse in
                    // ReadSettings accepts.
                    clientkey.SetValue("IsHardware", IsHardware.ToString());
                    res = true;
                }
                catch { }
                clientkey.Close();
            }
            return res;
        }
    }
}
