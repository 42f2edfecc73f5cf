/*
 * Settings handed to the native constructor as an unmanaged block of this layout.
 */
using System.Runtime.InteropServices;

namespace CamMonitorNativeLibrary
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeCamMonitorSettings
    {
        public bool m_enableSettingsModal;
    }
}
