/*
 * Contract for a splitter that accepts byte chunks and raises OnDataReady for each completed
 * block.
 */
using System;

namespace ForwardCommon.StreamProcessor
{
    interface IByteStreamSplitter
    {
        void AddBytes(byte[] bytes);
        event EventHandler<DataReadyArgs> OnDataReady;
    }
}
