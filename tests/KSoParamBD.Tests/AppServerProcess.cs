/*
 * Starts the AppServer program as a child mono process on a loopback port chosen once in the
 * constructor, and hands out KSoParam objects connected to it, bare from Connect or already logged
 * in as ana from Login. After Dispose, Start can run the server again on the same port.
 */
namespace KSoParamBD.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using Xunit;

    /// <summary>
    /// The stand-in application server (stubs/AppServer, built with the solution) run by mono on a
    /// free loopback port, for the user ana with the password secreto.
    /// </summary>
    public sealed class AppServerProcess : IDisposable
    {
        public readonly int Port;
        public Process Process { get; private set; }

        public AppServerProcess()
        {
            // Binding port 0 makes the system pick a free port, read back from the endpoint; the
            // listener is then stopped so the server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public void Start()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "KSoParamBD.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string exe = Path.Combine(root, "stubs", "AppServer", "bin", "Debug", "net48", "AppServer.exe");
            var info = new ProcessStartInfo("mono", exe + " " + Port + " ana=secreto") { RedirectStandardOutput = true };
            Process = Process.Start(info);
            // Reading the first output line blocks until the server prints that it listens, so no
            // client connects before the host is open.
            Assert.StartsWith("AppServer listening", Process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            Process.Kill();
            Process.WaitForExit();
        }

        public KSoParam Connect()
        {
            var param = new KSoParam();
            param.Set_Appserver("localhost:" + Port, "KSoParamWCF");
            return param;
        }

        public KSoParam Login()
        {
            KSoParam param = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, param.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return param;
        }
    }
}
