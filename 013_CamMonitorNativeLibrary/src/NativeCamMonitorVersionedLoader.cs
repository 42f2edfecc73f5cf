/*
 * Finds the function table in a loaded native monitor library and builds the INativeCamMonitor
 * over it: the table is the module's export "CamMonitorSDK", found with kernel32's
 * GetProcAddress, copied as CamMonitorSDKV1 and bound by CamMonitorImportedSDK.
 */
using System;
using System.Runtime.InteropServices;

namespace CamMonitorNativeLibrary
{
    internal static class NativeCamMonitorVersionedLoader
    {
        private const string SDK_EXPORT_NAME = "CamMonitorSDK";

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, String procName);

        public static INativeCamMonitor GetSDK(IntPtr hModule)
        {
            IntPtr table = GetProcAddress(hModule, SDK_EXPORT_NAME);
            if (table == IntPtr.Zero)
                throw new CamMonitorControl.CamMonitorLibNotFoundException("The loaded CamMonitor DLL has no " + SDK_EXPORT_NAME + " table.");
            var sdk = (CamMonitorSDKV1)Marshal.PtrToStructure(table, typeof(CamMonitorSDKV1));
            return new NativeCamMonitor(new CamMonitorImportedSDK(sdk));
        }
    }
}
