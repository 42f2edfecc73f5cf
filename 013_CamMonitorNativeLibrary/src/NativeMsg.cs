/*
 * A native message (routing fields and named parameters) reached through its Int64 handle and the
 * msg4c_*W functions of the loaded library; Dispose releases the reference this object holds.
 */
using System;
using System.Text;

namespace CamMonitorNativeLibrary
{
    internal class NativeMsg : INativeMsg
    {
        private delegate Int32 ReadText(StringBuilder ret, UInt32 size);

        private readonly CamMonitorImportedSDK _sdk;

        public NativeMsg(CamMonitorImportedSDK sdk, Int64 handle)
        {
            _sdk = sdk;
            Handle = handle;
        }

        public Int64 Handle { get; private set; }

        public String SourceType
        {
            get { return read((s, size) => _sdk.m_msg4c_GetSourceType_SafeW(Handle, s, size)); }
            set { _sdk.m_msg4c_SetSourceTypeW(Handle, value); }
        }

        public String SourceId
        {
            get { return read((s, size) => _sdk.m_msg4c_GetSourceId_SafeW(Handle, s, size)); }
            set { _sdk.m_msg4c_SetSourceIdW(Handle, value); }
        }

        public String Action
        {
            get { return read((s, size) => _sdk.m_msg4c_GetAction_SafeW(Handle, s, size)); }
            set { _sdk.m_msg4c_SetActionW(Handle, value); }
        }

        public String GetParam(String param)
        {
            return read((s, size) => _sdk.m_msg4c_GetParam_SafeW(Handle, param, s, size));
        }

        public void SetParam(String param, String value)
        {
            _sdk.m_msg4c_SetParamW(Handle, param, value);
        }

        public void FromString(String msg)
        {
            _sdk.m_msg4c_StringToMsgW(Handle, msg);
        }

        public void Dispose()
        {
            if (Handle == 0)
                return;
            _sdk.m_msg4c_DecRef(Handle);
            Handle = 0;
        }

        /// <summary>
        /// The getters return the size the text needs; a larger buffer is tried until it fits.
        /// </summary>
        private static String read(ReadText callback)
        {
            var builder = new StringBuilder(256);
            int needSize;
            while ((needSize = callback(builder, (UInt32)builder.Capacity)) > builder.Capacity)
                builder.Capacity = needSize;
            return builder.ToString();
        }
    }
}
