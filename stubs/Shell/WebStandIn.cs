// Stand-in for the platform's web app: serves the static pages copied beside this assembly (web/)
// with python3's http.server on 127.0.0.1.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Torvonix.Core.Shell.PageObjects
{
    public static class WebStandIn
    {
        private static Process server;

        /// <summary>
        /// Starts serving on the port and waits until it answers; the server stand-in's
        /// configuration reads the address from WEB_STAND_IN_ADDRESS.
        /// </summary>
        public static void Start(int port)
        {
            Environment.SetEnvironmentVariable("WEB_STAND_IN_ADDRESS", $"http://127.0.0.1:{port}");
            var root = Path.Combine(AppContext.BaseDirectory, "web");
            server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{root}\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            server.BeginErrorReadLine();
            server.BeginOutputReadLine();
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (tries < 100 && !server.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static void Stop()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill();
            }

            server = null;
        }
    }
}
