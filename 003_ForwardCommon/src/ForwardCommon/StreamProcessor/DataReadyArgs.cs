/*
 * Carries one completed block's bytes to OnDataReady handlers, keeping the array as given.
 */
using System;

namespace ForwardCommon.StreamProcessor
{
    class DataReadyArgs:EventArgs
    {
        private byte[] _data;
        public DataReadyArgs( byte[] data)
        {
            _data = data;
        }
        public byte[] Data
        {
            get { return _data; }
        }
    }
}
