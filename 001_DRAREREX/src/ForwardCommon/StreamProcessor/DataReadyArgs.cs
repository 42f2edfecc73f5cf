/*
 * Event arguments carrying one byte array. The constructor stores the array it is given, and Data
 * returns that same instance without copying it.
 */
using System;

namespace ForwardCommon.StreamProcessor
{
    /// <summary>
    /// Параметры события готовности данных.
    /// </summary>
    class DataReadyArgs : EventArgs
    {
        /// <summary>
        /// Данные.
        /// </summary>
        private byte[] _data;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="data">Данные.</param>
        public DataReadyArgs(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Данные.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
        }
    }
}
