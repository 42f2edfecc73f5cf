/*
 * Forwards each received block of device data unchanged to OnDataReady listeners, tagged with the
 * sender's address as a string, and reports the same fixed name as both its type and its
 * description.
 */
using System;

using ForwardContracts;
using ForwardCommon.StreamProcessor;
using ForwardCommon;


namespace BC4000Plugin
{
    public class BC4000Plugin : IPosPlugin2
    {
        public BC4000Plugin()
        {
        }

        #region IBasePosPlugin Members

        public string GetPluginType()
        {
            return "BC4000Plugin";
        }

        public string GetFullDescription()
        {
            return "BC4000Plugin";
        }
  
        #endregion

        #region IPosPlugin Members

        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<ResponseEventArgs> OnResponse;
        public event EventHandler<PosErrorEventArgs> OnPosError;

        public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            // The data is dropped silently when no listener is attached or info is null, and this
            // class never raises OnResponse or OnPosError.
            if (OnDataReady != null && info != null)
                OnDataReady(this, new DataReadyEventArgs(info.Address.ToString(), data));
        }

        #endregion
    }
}
