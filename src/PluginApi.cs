/*
 * Declares P/Invoke entry points into the native plugin library named in each attribute, all using
 * the cdecl calling convention and exchanging text as UTF-8 strings. Version, VersionEx and
 * SmartcardList take no argument. Every other function takes exactly one string and returns one
 * string, so the textual format on both sides is whatever the library defines. The class holds no
 * state. The runtime loads the library on the first call to any of these methods, so a missing DLL
 * or export shows up as an exception at that call rather than at startup.
 */
using System;
using System.Runtime.InteropServices;

namespace dalnotia
{
    public static class PluginApi
    {
        /// <summary>
        /// SetLastError lets a caller read the native error code with Marshal.GetLastWin32Error
        /// straight after a call. The explicit UTF-8 MarshalAs attributes take precedence over
        /// CharSet for the argument and the returned string.
        /// </summary>
        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string Version();

        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string VersionEx();

        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string ComputeHash( [MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string SignHash([MarshalAs(UnmanagedType.LPUTF8Str)] string param);
        /// <summary>
        /// The blank line below does not detach this attribute; it still applies to SignCms
        /// together with the return attribute.
        /// </summary>
        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]

        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string SignCms([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string Decrypt([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        /// <summary>
        /// Takes one string like the single-item calls; any array structure has to be encoded
        /// inside that string by the caller.
        /// </summary>
        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string SignHashArray([MarshalAs(UnmanagedType.LPUTF8Str)] string param);
        
        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string ProvidersList([MarshalAs(UnmanagedType.LPUTF8Str)] string param);
        
        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string FindContainer([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string TryWithoutPin([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        /// <summary>
        /// Any Base64 conversion happens inside the native library; the string is only marshalled
        /// here.
        /// </summary>
        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string CertificateFromBase64([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string CertificateToBase64([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string CertificatesList([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

	    [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string FindCertificate([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

		[DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string SerializeCertificate([MarshalAs(UnmanagedType.LPUTF8Str)] string param);
       
        /// <summary>
        /// Like Version and VersionEx, this call takes no argument.
        /// </summary>
        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string SmartcardList();

        /// <summary>
        /// Each entry point is resolved by the method's own name because no EntryPoint is set, so
        /// renaming a method here breaks its binding.
        /// </summary>
        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string CreateRequest([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string WriteCertificate([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        /// <summary>
        /// The HW variants have exactly the same signatures as CreateRequest and WriteCertificate;
        /// only the exported function they bind to differs.
        /// </summary>
        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string CreateRequestHW([MarshalAs(UnmanagedType.LPUTF8Str)] string param);

        [DllImport(@"selderio-plugin.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPUTF8Str)]
        public static extern string WriteCertificateHW([MarshalAs(UnmanagedType.LPUTF8Str)] string param);
    }
}
