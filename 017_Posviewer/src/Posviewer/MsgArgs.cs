/*
 * Event arguments carrying one message; PosClientForm raises its replies to the core with them.
 */
using System;
using DRAREREX.Misc;

namespace Posviewer
{
    public class MsgArgs : EventArgs
    {
        public Msg Message { get; set; }
    }
}
