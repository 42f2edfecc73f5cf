/*
 * Holds one slave's settings as a grid row, and the grid binds its columns to these properties by
 * name. Guid and flags are set only by the constructor and exposed through methods, so they pass
 * untouched from load to save.
 */
using System;
using System.Data.OleDb;

namespace PosAggregatorSetup
{
    class DBConnection
    {
        private Guid _guid;
        private int _flags;
        public DBConnection(Guid guid, int flags)
        {
            _guid = guid;
            _flags = flags;
        }

        public Guid GetGuid()
        {
            return _guid;
        }

        public int GetFlags()
        {
            return _flags;
        }

        public string Slave
        {
            get;
            set;
        }


        public string ConnectionString
        {
            get;
            set;
        }

        public string User
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public uint Timeout
        {
            get;
            set;
        }

        public bool Active
        {
            get;
            set;
        }
    }
}
