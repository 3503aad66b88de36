/*
 * Constant registry key path and the name used for client settings.
 */
using Microsoft.Win32;

namespace dalnotia
{
    public static class ConfigConstants
    {
        public const string RegistryPath = "SOFTWARE\\SeldeRio\\TORDALOR";
        public const string ClientSettings = "Clients";
    }
}
