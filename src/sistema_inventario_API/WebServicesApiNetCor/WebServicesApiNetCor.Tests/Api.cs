using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace WebServicesApiNetCor.Tests
{
    // Starts the SQL Server stand-in with the given scripts, then the built API pointed at it, each in its own process.
    public sealed class Api : IDisposable
    {
        static readonly DirectoryInfo Output = new(AppContext.BaseDirectory);
        /// <summary>
        /// From an output folder such as
        /// .../WebServicesApiNetCor/WebServicesApiNetCor.Tests/bin/Debug/net10.0, Configuration is
        /// Debug and Src is .../WebServicesApiNetCor, four levels up.
        /// </summary>
        static readonly string Configuration = Output.Parent.Name, Src = Output.Parent.Parent.Parent.Parent.FullName;
        readonly StringBuilder log = new();
        readonly Process stub, api;
        public readonly HttpClient Http;

        public Api() : this([Path.Combine(Src, "WebServicesApiNetCor", "Database", "schema.sql"), Path.Combine(Src, "WebServicesApiNetCor.Tests", "data.sql")]) { }

        Api(string[] scripts)
        {
            int db = FreePort(), http = FreePort();
            try
            {
                stub = Start(Path.Combine(Src, "..", "..", "..", "stubs", "SqlServer", "bin", Configuration, "net10.0"), "SqlServer.dll", ["--port", db.ToString(), .. scripts]);
                WaitFor(db);
                api = Start(Path.Combine(Src, "WebServicesApiNetCor", "bin", Configuration, "net10.0"), "WebServicesApiNetCor.dll",
                    [$"--DefaultConnection:ConnectionString=Server=127.0.0.1,{db};Database=Inventario;User Id=test;Password=test", $"--Kestrel:EndPoints:Http:Url=http://127.0.0.1:{http}", "--environment", "Development"]);
                WaitFor(http);
            }
            catch { Dispose(); throw; }
            Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{http}/") };
        }

        public static Api WithoutScripts() => new([]);

        public string Log { get { lock (log) return log.ToString(); } }

        // The console of both processes shows the text within a few seconds.
        public bool Logged(string text)
        {
            // Polls every 100 ms for up to 10 seconds, since output arrives asynchronously from
            // the redirected streams.
            for (var wait = Stopwatch.StartNew(); wait.Elapsed.TotalSeconds < 10; Thread.Sleep(100))
                if (Log.Contains(text)) return true;
            return false;
        }

        Process Start(string folder, string dll, string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(dll);
            foreach (var arg in args) info.ArgumentList.Add(arg);
            var process = new Process { StartInfo = info };
            // Handlers run on pool threads and share the log, so every append and read locks it; a
            // null e.Data at stream end appends an empty line.
            process.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        void WaitFor(int port)
        {
            for (var wait = Stopwatch.StartNew(); wait.Elapsed.TotalSeconds < 60; Thread.Sleep(200))
            {
                // A successful TCP connect proves the process is listening; the probe connection
                // is closed at once.
                try { using var client = new TcpClient("127.0.0.1", port); return; }
                catch (SocketException) { }
            }
            throw new TimeoutException($"Nothing listens on port {port}:\n{Log}");
        }

        static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port, which is read back from the bound
            // endpoint.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Http?.Dispose();
            // Kill(true) ends each whole process tree, the API before the database it uses.
            foreach (var process in new[] { api, stub })
                if (process != null) { process.Kill(true); process.WaitForExit(); }
        }
    }
}
