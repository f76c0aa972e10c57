using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ShopManager.Tests
{
    /// <summary>The shop API stand-in on a free loopback port, with its own copy of the data file.</summary>
    public class ShopApi : IDisposable
    {
        readonly Process _process;

        public string Url { get; }
        public string DataFile { get; } = Path.GetTempFileName();

        public ShopApi() : this(FreePort())
        {
        }

        /// <summary>On a given port: the demo shop of the app's resources is at port 5080.</summary>
        protected ShopApi(int port)
        {
            Url = "http://127.0.0.1:" + port;
            // Each instance works on its own copy of the data file, so changes the server makes
            // stay local to one test.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), DataFile, true);
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "ShopServer.dll")}\" --urls {Url} --data \"{DataFile}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            _process = Process.Start(start);
            string line;
            // This blocks until the server prints a line containing "listening". A null line means
            // the server's output ended first.
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
                throw new InvalidOperationException("the shop API stand-in did not start on " + Url);
            // Output is drained into the log for the rest of the process's life, which also keeps
            // the pipe from filling.
            System.Threading.Tasks.Task.Run(() =>
            {
                while ((line = _process.StandardOutput.ReadLine()) != null)
                    lock (_log)
                        _log.AppendLine(line);
            });
        }

        readonly System.Text.StringBuilder _log = new System.Text.StringBuilder();

        /// <summary>The requests the stand-in has answered, one a line.</summary>
        public string Log
        {
            get
            {
                // The pause gives the background reader time to append lines for requests that
                // were just answered.
                System.Threading.Thread.Sleep(200);
                lock (_log)
                    return _log.ToString();
            }
        }

        public string Data => File.ReadAllText(DataFile);

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
            File.Delete(DataFile);
        }
    }
}
