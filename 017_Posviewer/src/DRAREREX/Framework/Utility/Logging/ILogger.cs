/*
 * Logging contract: Configure takes a configuration file path, and each of five severity levels,
 * Debug to Fatal, logs an entry object either alone or with an exception.
 */
using System;

namespace DRAREREX.Framework.Utility.Logging
{
    internal interface ILogger
    {
        void Configure(string configFile);

        void Debug(Object logEntry);
        void Debug(Exception t, Object logEntry);

        void Info(Object logEntry);
        void Info(Exception t, Object logEntry);

        void Warn(Object logEntry);
        void Warn(Exception t, Object logEntry);

        void Error(Object logEntry);
        void Error(Exception t, Object logEntry);

        void Fatal(Object logEntry);
        void Fatal(Exception t, Object logEntry);
    }
}
