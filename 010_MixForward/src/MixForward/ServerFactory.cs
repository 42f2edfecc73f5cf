/*
 * Maps a configured port type string to the constructor of the matching server, reading only the
 * configuration fields that server needs. An unknown type falls back to a TCP server and rewrites
 * portType to "TCP", so the caller learns which server was created.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using MixForward.Server;

namespace MixForward
{
    /// <summary>
    /// Class representing server factory
    /// </summary>
    internal class ServerFactory
    {
        /// <summary>
        /// Create server
        /// </summary>
        /// <param name="config">Server configuration</param>
        /// <param name="portType">Returning value of port type</param>
        /// <returns></returns>
        public static IServer CreateServer(MixForwardConfig config, ref string portType)
        {
            Func<MixForwardConfig, IServer> func;
            // The dictionary uses the default case-sensitive comparer, so "udp" falls back to TCP.
            // A null portType makes TryGetValue throw ArgumentNullException.
            if (!creators.TryGetValue(portType, out func))
            {
                portType = "TCP";
                func = createNetServerTCP;
            }
            return func(config);
        }

        /// <summary>
        /// Keys are the accepted port type names; TCP has no key because it is the fallback.
        /// </summary>
        private static Dictionary<string, Func<MixForwardConfig, IServer>> creators
            = new Dictionary<string, Func<MixForwardConfig, IServer>>
                {
                    {"RS232",       createComServer},
                    {"UDP",         createNetServerUdp},
                    {"MSMQ",        createMSMQServer},
                    {"PLUGIN",      createPluginServer},
                    {"WEBSERVICE",  createWebService},
                    {"JMS",         createJMSClient},
                    {"TCPCLIENT",   createTcpClient}
                };


        private static IServer createNetServerTCP(MixForwardConfig config)
        {
            return new NetServer(config.ServerIp, config.ServerPort, ProtocolType.Tcp, null);
        }

        private static IServer createNetServerUdp(MixForwardConfig config)
        {
            // MultiCastIP is parsed only when MultiCast is set, and an invalid address throws
            // FormatException here.
            return new NetServer(config.ServerIp, config.ServerPort, ProtocolType.Udp, config.MultiCast ? IPAddress.Parse(config.MultiCastIP) : null);                
        }

        private static IServer createComServer( MixForwardConfig config )
        {
            var settings = config.RS232Settings;
            // Positive DtrEnable and RtsEnable values switch the lines on; zero or negative leave
            // them off.
            return new SerialPortServer(settings.PortName, settings.BaudRate, settings.DtrEnable > 0, settings.RtsEnable > 0);
        }

        private static IServer createMSMQServer( MixForwardConfig config )
        {
            return new MSMQServer( config.MSMQSettings );
        }

        private static IServer createPluginServer( MixForwardConfig config )
        {
            return new PluginServer( config );
        }

        private static IServer createWebService(MixForwardConfig config)
        {
            return new WebServiceHolder(config.ServerIp, config.ServerPort);
        }

        private static IServer createJMSClient(MixForwardConfig config)
        {
            return new JMSHolder(config.JMSSettings);
        }

        private static IServer createTcpClient( MixForwardConfig config )
        {
            return new TcpClients( config.TcpClientsSettings );
        }
    }
}
