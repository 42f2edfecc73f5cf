/*
 * Argument objects of the control's events: each carries the values of one native callback in
 * public lower-case fields. OnCameraSetup's canSetup reads and writes the native flag it points to,
 * so a handler answers the native side during the call.
 */
using System;
using System.Runtime.InteropServices;

namespace CamMonitorNativeLibrary
{
    /// <summary>
    /// The constructor stores the state value as given. No range check is made, so any int the
    /// caller passes, including negatives, reaches handlers unchanged.
    /// </summary>
    public class _DCamMonitorEvents_ReadyStateChangeEvent
    {
        public int state;

        public _DCamMonitorEvents_ReadyStateChangeEvent(int state)
        {
            this.state = state;
        }
    }

    public class _DCamMonitorEvents_OnMsgReceiveEvent
    {
        /// <summary>
        /// The string reference is stored without a null check. A handler should allow for msg
        /// being null or empty.
        /// </summary>
        public string msg;

        public _DCamMonitorEvents_OnMsgReceiveEvent(string msg)
        {
            this.msg = msg;
        }
    }

    public class _DCamMonitorEvents_OnCamListChangeEvent
    {
        public int camId;
        public int action;

        /// <summary>
        /// Both ints are stored in the order received and are not validated. A caller that swaps
        /// camId and action produces an object that looks valid but is wrong.
        /// </summary>
        public _DCamMonitorEvents_OnCamListChangeEvent(int camId, int action)
        {
            this.camId = camId;
            this.action = action;
        }
    }

    public class _DCamMonitorEvents_OnConnectStateChangedEvent
    {
        public int state;

        public _DCamMonitorEvents_OnConnectStateChangedEvent(int state)
        {
            this.state = state;
        }
    }

    /// <summary>
    /// The mouse events share one shape: button, shift state and position.
    /// </summary>
    public class _DCamMonitorEvents_MouseEvent
    {
        /// <summary>
        /// These fields are public and writable, so any code holding the object can change button,
        /// shift or position after construction.
        /// </summary>
        public int button;
        public int shift;
        public int x;
        public int y;

        public _DCamMonitorEvents_MouseEvent(int button, int shift, int x, int y)
        {
            this.button = button;
            this.shift = shift;
            this.x = x;
            this.y = y;
        }
    }

    public class _DCamMonitorEvents_DblClickEvent : _DCamMonitorEvents_MouseEvent
    {
        /// <summary>
        /// This subclass adds no members and passes all four values to the base constructor
        /// unchanged. A DblClick and a MouseDown built from the same inputs hold equal fields and
        /// differ only in type.
        /// </summary>
        public _DCamMonitorEvents_DblClickEvent(int button, int shift, int x, int y) : base(button, shift, x, y) { }
    }

    public class _DCamMonitorEvents_MouseDownEvent : _DCamMonitorEvents_MouseEvent
    {
        public _DCamMonitorEvents_MouseDownEvent(int button, int shift, int x, int y) : base(button, shift, x, y) { }
    }

    public class _DCamMonitorEvents_MouseUpEvent : _DCamMonitorEvents_MouseEvent
    {
        public _DCamMonitorEvents_MouseUpEvent(int button, int shift, int x, int y) : base(button, shift, x, y) { }
    }

    public class _DCamMonitorEvents_MouseMoveEvent : _DCamMonitorEvents_MouseEvent
    {
        public _DCamMonitorEvents_MouseMoveEvent(int button, int shift, int x, int y) : base(button, shift, x, y) { }
    }

    public class _DCamMonitorEvents_OnVideoFrameEvent
    {
        public int camId;
        public double date;
        public int fraction;
        /// <summary>
        /// The array is stored by reference, not copied. Later writes to that array by any holder
        /// show through this field, and a null buffer is kept as null.
        /// </summary>
        public byte[] buffer;

        public _DCamMonitorEvents_OnVideoFrameEvent(int camId, double date, int fraction, byte[] buffer)
        {
            this.camId = camId;
            this.date = date;
            this.fraction = fraction;
            this.buffer = buffer;
        }
    }

    public class _DCamMonitorEvents_OnMonitorEventEvent
    {
        public int eventType;
        public int param1;
        public int param2;

        public _DCamMonitorEvents_OnMonitorEventEvent(int eventType, int param1, int param2)
        {
            this.eventType = eventType;
            this.param1 = param1;
            this.param2 = param2;
        }
    }

    public class _DCamMonitorEvents_OnMsgReceiveExEvent
    {
        public string t;
        public string id;
        public string action;
        public string paramsFormat;
        /// <summary>
        /// par is typed object, so it can hold any value or null. Callers must check its runtime
        /// type before using it.
        /// </summary>
        public object par;

        public _DCamMonitorEvents_OnMsgReceiveExEvent(string t, string id, string action, string paramsFormat, object par)
        {
            this.t = t;
            this.id = id;
            this.action = action;
            this.paramsFormat = paramsFormat;
            this.par = par;
        }
    }

    public class _DCamMonitorEvents_OnVideoFrameExEvent
    {
        public int camId;
        public double date;
        public int fraction;
        public int milliseconds;
        public string filename;
        public int frameNumber;
        public int totalFrames;
        public string subtitles;
        /// <summary>
        /// As with the plain frame event, buffer shares the caller's array. The frame counts are
        /// kept as passed, with no check that frameNumber stays within totalFrames.
        /// </summary>
        public byte[] buffer;

        public _DCamMonitorEvents_OnVideoFrameExEvent(int camId, double date, int fraction, int milliseconds, string filename,
            int frameNumber, int totalFrames, string subtitles, byte[] buffer)
        {
            this.camId = camId;
            this.date = date;
            this.fraction = fraction;
            this.milliseconds = milliseconds;
            this.filename = filename;
            this.frameNumber = frameNumber;
            this.totalFrames = totalFrames;
            this.subtitles = subtitles;
            this.buffer = buffer;
        }
    }

    public class _DCamMonitorEvents_OnUserTimeEnterEvent
    {
        public int camId;
        public double date;

        public _DCamMonitorEvents_OnUserTimeEnterEvent(int camId, double date)
        {
            this.camId = camId;
            this.date = date;
        }
    }

    public class _DCamMonitorEvents_OnCameraSetupEvent
    {
        public int camId;
        /// <summary>
        /// The readonly pointer cannot be redirected after construction. The int it points to can
        /// still be read and written any number of times.
        /// </summary>
        private readonly IntPtr _canSetup;

        public _DCamMonitorEvents_OnCameraSetupEvent(int camId, IntPtr canSetup)
        {
            this.camId = camId;
            _canSetup = canSetup;
        }

        /// <summary>
        /// The native flag behind the pointer: nonzero lets the camera be set up.
        /// </summary>
        public int canSetup
        {
            // Each read fetches four bytes at the pointer afresh, with nothing cached. A value
            // written through the setter, for example 0, is returned by the next read.
            get { return Marshal.ReadInt32(_canSetup); }
            // The write goes straight to the native memory behind the pointer. A later read, by
            // this handler or another one holding the same object, sees the new value.
            set { Marshal.WriteInt32(_canSetup, value); }
        }
    }

    public class _DCamMonitorEvents_OnLayoutSwitchedEvent
    {
        public string msg;

        public _DCamMonitorEvents_OnLayoutSwitchedEvent(string msg)
        {
            this.msg = msg;
        }
    }

    /// <summary>
    /// msg is the native message handle; CamMonitorControl.AsMessage wraps it.
    /// </summary>
    public class _DCamMonitorEvents_OnGotCamInfo
    {
        /// <summary>
        /// The handle is kept as a raw long, and this class neither wraps nor releases it.
        /// </summary>
        public long msg;

        public _DCamMonitorEvents_OnGotCamInfo(long msg)
        {
            this.msg = msg;
        }
    }

    public class _DCamMonitorEvents_OnSaveSettingsEvent
    {
        /// <summary>
        /// Like the camera-info event, this stores the handle unchanged, and the class has no code
        /// that reads through it.
        /// </summary>
        public long msg;

        public _DCamMonitorEvents_OnSaveSettingsEvent(long msg)
        {
            this.msg = msg;
        }
    }

    public class _DCamMonitorEvents_OnMonitorDestroy
    {
        public long uniqueMonitorId;
        public long camMonitorImpl;

        /// <summary>
        /// Both handles are stored as given, without checks, so a zero value passes through to
        /// handlers.
        /// </summary>
        public _DCamMonitorEvents_OnMonitorDestroy(long uniqueMonitorId, long camMonitorImpl)
        {
            this.uniqueMonitorId = uniqueMonitorId;
            this.camMonitorImpl = camMonitorImpl;
        }
    }
}
