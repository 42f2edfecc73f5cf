/*
 * Stand-in for the result side of the Cognex DataMan SDK: ResultTypes, SimpleResult (with its id),
 * ComplexResult, Utils.ResultCollector and ImageArrivedEventArgs.GetImageFromImageBytes, with only
 * the members the 012 DataMan plug-in calls.
 *
 * A ResultCollector listens to one DataManSystem. Each RESULT line the reader sends becomes one
 * ComplexResult holding the parts of the collected types, read strings before images; a part of a
 * type the collector does not collect is handed to SimpleResultDropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace Cognex.DataMan.SDK
{
    [Flags]
    public enum ResultTypes
    {
        ReadString = 1,
        Image = 2
    }

    /// <summary>
    /// The kind of a simple result and the number of the read it belongs to.
    /// </summary>
    public class ResultId
    {
        public ResultId(ResultTypes type, int id)
        {
            Type = type;
            Id = id;
        }

        public ResultTypes Type { get; private set; }
        public int Id { get; private set; }
    }

    public class SimpleResult
    {
        public SimpleResult(ResultId id, byte[] data)
        {
            Id = id;
            Data = data;
        }

        public ResultId Id { get; private set; }
        public byte[] Data { get; private set; }

        public string GetDataAsString()
        {
            return Encoding.UTF8.GetString(Data);
        }
    }

    public class ComplexResult
    {
        public ComplexResult(List<SimpleResult> simpleResults)
        {
            SimpleResults = simpleResults;
        }

        public List<SimpleResult> SimpleResults { get; private set; }
    }

    public class ImageArrivedEventArgs : EventArgs
    {
        /// <summary>
        /// Decodes an image file's bytes (JPEG, PNG, BMP...).
        /// </summary>
        public static Image GetImageFromImageBytes(byte[] bytes)
        {
            return Image.FromStream(new MemoryStream(bytes));
        }
    }
}

namespace Cognex.DataMan.SDK.Utils
{
    public delegate void ComplexResultCompletedEventHandler(object sender, ComplexResult e);
    public delegate void SimpleResultDroppedEventHandler(object sender, SimpleResult e);

    public class ResultCollector : IDisposable
    {
        private readonly DataManSystem _system;
        private readonly ResultTypes _types;

        public ResultCollector(DataManSystem system, ResultTypes types)
        {
            _system = system;
            _types = types;
            _system.ResultArrived += onResultArrived;
        }

        public event ComplexResultCompletedEventHandler ComplexResultCompleted;
        public event SimpleResultDroppedEventHandler SimpleResultDropped;

        private void onResultArrived(List<SimpleResult> results)
        {
            foreach (var dropped in results.Where(r => (r.Id.Type & _types) == 0))
                SimpleResultDropped?.Invoke(this, dropped);
            var collected = results.Where(r => (r.Id.Type & _types) != 0).OrderBy(r => r.Id.Type).ToList();
            if (collected.Count > 0)
                ComplexResultCompleted?.Invoke(this, new ComplexResult(collected));
        }

        public void Dispose()
        {
            _system.ResultArrived -= onResultArrived;
        }
    }
}
