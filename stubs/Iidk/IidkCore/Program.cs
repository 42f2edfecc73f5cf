/*
 * Stand-in for the video system's core and POS servers in a manual run of Posviewer with the Iidk
 * stand-in: IidkCore.exe <port> <script>. It listens on 127.0.0.1:<port> and prints every line a
 * connection sends, marked with the object type that connection announced in its CONNECT line.
 * Script lines are "<object type> <action> => <message text>": when a connection of that type
 * sends a message with that action, each matching message text is sent back on it, in script
 * order (a CONNECT rule fires when the connection announces itself). Blank lines and lines
 * starting with # are skipped. Each line typed on standard input is sent to every POSVIEWER
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DRAREREX.Misc;

namespace IidkCore
{
    static class Program
    {
        private class Rule
        {
            public string ObjType;
            public string Action;
            public string Reply;
        }

        private class Connection
        {
            public string ObjType = string.Empty;
            public StreamWriter Writer;
        }

        private static readonly List<Connection> _connections = new List<Connection>();
        private static List<Rule> _rules;

        static void Main(string[] args)
        {
            _rules = File.ReadAllLines(args[1])
                .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#"))
                .Select(l =>
                {
                    int arrow = l.IndexOf("=>", StringComparison.Ordinal);
                    string[] trigger = l.Substring(0, arrow).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    return new Rule { ObjType = trigger[0], Action = trigger[1], Reply = l.Substring(arrow + 2).Trim() };
                })
                .ToList();
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("IidkCore listening on 127.0.0.1:{0}", args[0]);
            new Thread(() => readConsole()) { IsBackground = true }.Start();
            while (true)
            {
                TcpClient tcp = listener.AcceptTcpClient();
                new Thread(() => serve(tcp)) { IsBackground = true }.Start();
            }
        }

        private static void serve(TcpClient tcp)
        {
            Connection connection = new Connection { Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" } };
            lock (_connections)
                _connections.Add(connection);
            try
            {
                StreamReader reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Msg msg = new Msg(line);
                    if (msg.Action == "CONNECT" && msg.SourceType == "IIDK")
                        connection.ObjType = msg.GetParam("type");
                    Console.WriteLine("{0} -> {1}", connection.ObjType, line);
                    foreach (Rule rule in _rules.Where(r => r.ObjType == connection.ObjType && r.Action == msg.Action))
                    {
                        send(connection, rule.Reply);
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (_connections)
                _connections.Remove(connection);
            Console.WriteLine("{0} disconnected", connection.ObjType);
            tcp.Close();
        }

        private static void send(Connection connection, string text)
        {
            lock (connection)
                connection.Writer.WriteLine(text);
            Console.WriteLine("{0} <- {1}", connection.ObjType, text);
        }

        private static void readConsole()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                List<Connection> targets;
                lock (_connections)
                    targets = _connections.Where(c => c.ObjType == "POSVIEWER").ToList();
                foreach (Connection connection in targets)
                    send(connection, line);
            }
        }
    }
}
