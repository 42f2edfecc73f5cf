/*
 * Adapts an IPosPlugin, whose Translate call returns all of its output at once, to the
 * event-driven IPosPlugin2 contract. ProcessData runs Translate synchronously and raises
 * OnDataReady once for each output pair. It then turns a nonzero result code into a
 * PosErrorEventArgs. Errors the inner plugin raises on its own are forwarded through the same
 * OnPosError path. OnResponse accepts subscribers but never stores them, so they receive nothing.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using ForwardContracts;
using DRAREREX.Misc;

namespace MixForward
{
    /// <summary>
    /// Wrapper for IPosPlugin. This wrapper adopted IPosPlugin for use with IPosPlugin2
    /// </summary>
    public class PosPluginWrapper : IPosPlugin2, IBasePosPlugin
    {
        private readonly IPosPlugin _plugin;

        public PosPluginWrapper(IPosPlugin plugin)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException();
            }
            this._plugin = plugin;
            // Subscribed once for the wrapper's lifetime, so errors the inner plugin raises on its
            // own reach subscribers of this wrapper's OnPosError.
            _plugin.OnPosError += onPosError;
        }

        #region IPosPlugin2 Implementation
        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<ResponseEventArgs> OnResponse
        {
            add { }
            remove { }
        }
        public event EventHandler<PosErrorEventArgs> OnPosError;
        public void ProcessData(byte[] data, ForwardContracts.PluginAdditionalInfo info)
        {
            var outputData = new List<KeyValuePair<string, object>>(); 
            var result    = _plugin.Translate(data, ref outputData);

            foreach (var pair in outputData)
            {
                DataReadyEventArgs eventArgs = null;
                // XmlDocument values use the document constructor; anything else is cast with as
                // string, so a value that is neither arrives as null.
                if (pair.Value is XmlDocument)
                    eventArgs = new DataReadyEventArgs(pair.Key, pair.Value as XmlDocument, null);
                else
                    eventArgs = new DataReadyEventArgs(pair.Key, pair.Value as string);
                if (OnDataReady != null)
                    OnDataReady(this, eventArgs);
            }
            // The result is checked only after every output pair has been raised, so partial
            // output still reaches listeners. Example: code 3 with message "bad" gives the
            // exception text "3 [bad]".
            var plugErrorCode = result.Result();
            if ( plugErrorCode != 0 )
            {
                var errorMessage = string.Format( "{0} [{1}]", plugErrorCode, result.GetMessageError() );
                this.onPosError( this, new PosErrorEventArgs(new Exception( errorMessage)) );
            }
        }
        #endregion

        #region IBasePosPlugin implementation
        public string GetPluginType()
        {
            // The cast requires the wrapped plugin to also implement IBasePosPlugin; otherwise it
            // throws InvalidCastException.
            return ((IBasePosPlugin) _plugin).GetPluginType();
        }

        public string GetFullDescription()
        {
            return ((IBasePosPlugin) _plugin).GetFullDescription();
        }
        #endregion

        private void onPosError(object sender, PosErrorEventArgs e)
        {
            CSU.Call(this, OnPosError, e);
        }
    }
}
