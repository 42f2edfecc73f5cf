/*
 * Cuts a byte stream into packets that run from a start marker through an end marker. Each byte is
 * first appended if a packet is open, then fed to both matchers. A completed start marker clears
 * the buffer and refills it with a fresh copy of the marker. A completed end marker closes an
 * open packet and raises OnDataReady with a copy of the buffer. Because appending comes before
 * matching, the packet ends with the end marker's bytes.
 */
using System;
using System.Collections.Generic;

namespace ForwardCommon.StreamProcessor
{
    /// <summary>
    /// Сепаратор пакетов в потоке.
    /// </summary>
    class BlockSplitter : IByteStreamSplitter
    {
        /// <summary>
        /// Данные в текущий момент пишутся в буфер?
        /// </summary>
        private bool _writing;

        /// <summary>
        /// Указатель на поиск заголовка.
        /// </summary>
        private CPatStr _startFinder = new CPatStr();

        /// <summary>
        /// Указатель на поиск конца.
        /// </summary>
        private CPatStr _endFinder = new CPatStr();

        /// <summary>
        /// Буфер.
        /// </summary>
        private List<byte> _buffer = new List<byte>();


        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="startBlock">Маркер начала пакета.</param>
        /// <param name="endBlock">Маркер конца пакета.</param>
        public BlockSplitter(byte[] startBlock, byte[] endBlock)
        {
            // Set throws ArgumentNullException for a null marker, so both markers are required.
            _startFinder.Set(startBlock);
            _endFinder.Set(endBlock);
        }

        /// <summary>
        /// Добавить данные в поток.
        /// </summary>
        /// <param name="bytes"></param>
        public void AddBytes(byte[] bytes)
        {
            // A null chunk is ignored.
            if (bytes != null)
            {
                foreach (byte b in bytes)
                {
                    addByte(b);
                }
            }
        }

        /// <summary>
        /// Событие при готовности данных.
        /// </summary>
        public event EventHandler<DataReadyArgs> OnDataReady;

        // Обработать поступивший байт.
        private void addByte(byte b)
        {
            // пишем в буфер.
            if (_writing)
            {
                _buffer.Add(b);
            }

            // проверяем на новый заголовок
            bool started = _startFinder.Find(b);

            // проверяем на новый конец
            bool ended = _endFinder.Find(b);

            // The start check comes before the end check, so if both markers complete on the same
            // byte, the packet raised is just the start marker.
            if (started)
            {
                _writing = true;

                // старый буфер чистим
                _buffer.Clear();

                // заголовок в буфер
                _buffer.AddRange(_startFinder.GetPattern());
            }

            if (ended && _writing)
            {
                _writing = false;

                // Without a subscriber nothing is raised, and the buffer is kept until the next
                // start marker clears it.
                if (OnDataReady != null)
                {
                    // объем данных в буфере
                    int count = _buffer.Count;

                    if (count > 0)
                    {
                        // получаем копию буфера
                        byte[] buff = new byte[count];
                        // A copy is raised so handlers keep their data after the buffer is later
                        // cleared or extended.
                        _buffer.CopyTo(0, buff, 0, count);

                        OnDataReady(this, new DataReadyArgs(buff));
                    }
                }
            }
        }
    }
}
