/*
 * Launches the platform server executable under mono on a free loopback port and waits until it
 * accepts TCP connections. WriteSettings then writes the settings file and client row that make
 * the code under test sign in to it. The server is started with a fixed client ID, company and
 * certificate, so tests can provoke refusals by writing other values. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using Pelbenor.Platform;

namespace Tests.Platform
{
    /// <summary>Starts the web platform stand-in on a free 127.0.0.1 port and points PlatformSettings.json at it.</summary>
    public sealed class PlatformServerProcess : IDisposable
    {
        public const string ClientID = "pelbenor-v3";
        public const string CompanyKey = "c0ffee00-0000-4000-8000-000000000001";
        private readonly Process _process;

        public int Port { get; }
        public string URL => $"http://127.0.0.1:{Port}";

        public PlatformServerProcess()
        {
            Port = FreePort();
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{Repo("stubs/PlatformServer/bin/Debug/PlatformServer.exe")}\" {Port} --client {ClientID} " +
                                                                  $"--company {CompanyKey}=Testfirma=999888777 --cert \"{Repo("tests/Platform/client.cer")}\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Standard output is drained by an empty handler so the redirected pipe cannot fill
            // and stall the server; standard error is kept for the failure message.
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            // Polls up to 100 times, sleeping 100 ms after each failed connect, so startup gets
            // about ten seconds.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, Port); return; } } catch (SocketException) { }
            throw new Exception("The platform stand-in did not start: " + _process.StandardError.ReadToEnd());
        }

        /// <summary>Writes the settings file with this server as endpoint "Test" and the V3 client linked to the test company.</summary>
        public PlatformSettings WriteSettings(string clientID = ClientID)
        {
            // Backslashes in the certificate path are doubled to keep the JSON string valid. The
            // clientID parameter lets a test write a client the server was not started with.
            File.WriteAllText(PlatformSettings.FilePath, "{\"EndPoints\":[{\"Name\":\"Test\",\"URL\":\"" + URL + "\"}],\"Settings\":[{\"SettingName\":null,\"EndPoint\":\"Test\"," +
                              "\"ClientID\":\"" + clientID + "\",\"Scope\":\"AppFramework\",\"CertificateFilePath\":\"" + Repo("tests/Platform/client.pfx").Replace("\\", "\\\\") + "\"}]}");
            var ctx = Pelbenor.BizFactory.PelbenorContextSingleton.Get();
            // Each call adds a row linking the current client number to CompanyKey.
            ctx.ExecuteNonQueries($"INSERT INTO a..Client (ClientNumber, Name, WebCompanyKey) VALUES ({ctx.Client}, 'Testklient', '{CompanyKey}')");
            return PlatformSettings.Load();
        }

        public static string Repo(string path)
        {
            // Walks up from the test output directory to the first one that contains
            // stubs/PlatformServer and resolves path against it.
            for (var dir = new DirectoryInfo(TestContext.CurrentContext.TestDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs", "PlatformServer")))
                    return Path.Combine(dir.FullName, path);
            throw new DirectoryNotFoundException("Repository root not found above " + TestContext.CurrentContext.TestDirectory);
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free port, and the listener is stopped at
            // once so the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // An InvalidOperationException from HasExited or Kill is swallowed so the process
            // object still gets disposed.
            try { if (!_process.HasExited) _process.Kill(); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }
}
