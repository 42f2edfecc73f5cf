/*
 * Shared helpers of every test project that need no program's types: the checkout's root and
 * MixForward's output folder, a free loopback port, a bounded wait, and a copy of a folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TestSupport
{
    public static class Paths
    {
        /// <summary>
        /// The checkout's root: the first folder above the test assembly that holds
        /// Directory.Build.props and a tests folder.
        /// </summary>
        public static readonly string RepoRoot = findRoot();

        public static string MixForwardDir
        {
            get { return Path.Combine(RepoRoot, "out", "MixForward"); }
        }

        private static string findRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !(File.Exists(Path.Combine(dir.FullName, "Directory.Build.props")) && Directory.Exists(Path.Combine(dir.FullName, "tests"))))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Copies a folder with everything under it (a program's output folder into a test's own).
        /// </summary>
        public static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (condition())
                    return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
