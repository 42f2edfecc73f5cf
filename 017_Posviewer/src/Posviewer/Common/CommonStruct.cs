/*
 * Plain data holders shared across the viewer, mostly settable properties with no logic. PosViewer
 * ties a register's base parameters to its connection state and its titles, and each Title points
 * to a camera through CamId. PosQuery reads its parameters through its Msg object.
 */
using DRAREREX.Misc;
using System;
using System.Collections.Generic;

namespace Posviewer.Common
{
    class Arch
    {
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string IpAddress { get; set; }
        public string[] Cameras { get; set; }
    }
    
    public class TagData
    {
        public string check_id { get; set; }
        public DateTime checkDate { get; set; }
    }

    public class ReplaceData
    {
        public string param { get; set; }
        public string value { get; set; }
    }    

    public class BaseMsgParams
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string IpAddress { get; set; }
        public string CameraId { get; set; }
    }

    public class Title
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CamId { get; set; }
    }
    
    public class PosViewer
    {
        public BaseMsgParams BaseParams { get; set; }        
        public PosState State { get; set; }
        public List<Title> Titles = new List<Title>();
        /// <summary>
        /// Assigned at construction, so every PosViewer instance gets its own Guid.
        /// </summary>
        public Guid UsedGuid = Guid.NewGuid();
        public int BusyIndex { get; set; }
        /// <summary>
        /// Only resets State to Disconnected, and leaves BaseParams and Titles as they are.
        /// </summary>
        public void Titlie()
        {
            State = PosState.Disconnected;
        }
    }
    
    class PosQuery
    {
        public string QrName { get; set; }
        public string QrQuery { get; set; }
        public Msg QrParams { get; set; }
        public bool HasChild { get; set; }
        public string ChildQueryName { get; set; }
        /// <summary>
        /// Delegates to QrParams, so QrParams must be set before calling, or a
        /// NullReferenceException is thrown.
        /// </summary>
        public string GetQueryParam(string param)
        {
            return QrParams.GetParam(param);
        }
    }

    class CountReceipts
    {
        public int AllCount { get; set; }
        public int CurrentDonwload { get; set; }
    }
    
}
