/*
 * Describes a disposable native message reached through an Int64 handle, with routing fields,
 * named string parameters and parsing from text.
 */
using System;

namespace CamMonitorNativeLibrary
{    
    public interface INativeMsg : IDisposable
    {
        Int64 Handle { get; }

        String SourceType
        {
            get;
            set;
        }

        String SourceId
        {
            get;
            set;
        }

        String Action
        {
            get;
            set;
        }

        String GetParam(String param);
        void SetParam(String param, String value);
        void FromString(String msg);
    }
}
