using System;

namespace ForwardCommon.StreamProcessor
{
    /// <summary>
    /// Интерфейс сепаратора байтового потока.
    /// </summary>
    interface IByteStreamSplitter
    {
        /// <summary>
        /// Добавляет данные в поток.
        /// </summary>
        /// <param name="bytes">Данные.</param>
        void AddBytes(byte[] bytes);

        /// <summary>
        /// Событие при готовности данных.
        /// </summary>
        event EventHandler<DataReadyArgs> OnDataReady;
    }
}
