/*
 * Each helper server runs as a child process on loopback, using a port the OS hands out just
 * before it starts, and the shop and order data are written to temporary folders first. Start
 * blocks until its port accepts a TCP connection, so the constructor returns only once every
 * server can be reached. Shop and SaveSettings use the same ports and credentials, so HTTP reads
 * and the program's saved settings point at these servers. Dispose kills every recorded process
 * and deletes every folder NewFolder made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace QuanoDex.Tests
{
    /// <summary>
    /// Starts the stand-in shop and web-order service on free loopback ports (from the sample data
    /// or the data a test gives), an FTP server on a temporary folder, and on request an SFTP
    /// server on port 22; Dispose stops them all.
    /// </summary>
    sealed class Servers : IDisposable
    {
        /// <summary>
        /// Shop sends Token as its access header; User and Pass log in to both the FTP and the SFTP
        /// server.
        /// </summary>
        public const string Token = "test-token", User = "partner", Pass = "partnerpass";
        /// <summary>
        /// Worked out once, when the type is first used; if FindStubs throws, every Servers
        /// constructor fails from then on.
        /// </summary>
        public static readonly string Stubs = FindStubs();
        /// <summary>
        /// Each instance gets its own three ports before the constructor body runs, so the URL
        /// properties stay fixed for its lifetime.
        /// </summary>
        public readonly int ShopPort = FreePort(), OrdersPort = FreePort(), FtpPort = FreePort();
        /// <summary>
        /// Everything that Dispose must undo is recorded in these two lists.
        /// </summary>
        private readonly List<Process> processes = new List<Process>();
        private readonly List<string> folders = new List<string>();
        public readonly string FtpDir, SftpDir;

        public Servers(string shopJson = null, string ordersXml = null, bool sftp = false)
        {
            // Both folders are created even when sftp is false, so SftpDir is always a real, empty
            // folder.
            FtpDir = NewFolder();
            SftpDir = NewFolder();
            string shopFile = Path.Combine(NewFolder(), "shop.json");
            // A null shopJson falls back to the sample file. The scripts get a copy in a fresh
            // folder, never the file under stubs itself.
            File.WriteAllText(shopFile, shopJson ?? File.ReadAllText(Path.Combine(Stubs, "shop.json")));
            // Same folder and base name as shopFile with the extension changed, so the two data
            // files sit side by side.
            string ordersFile = Path.ChangeExtension(shopFile, ".xml");
            File.WriteAllText(ordersFile, ordersXml ?? File.ReadAllText(Path.Combine(Stubs, "weborders.xml")));
            // The shop server takes its port, the token it accepts, and the data file, as
            // positional arguments.
            Start("/usr/bin/python3", $"{Path.Combine(Stubs, "shopify_server.py")} {ShopPort} {Token} {shopFile}", ShopPort);
            Start("/usr/bin/python3", $"{Path.Combine(Stubs, "weborders_server.py")} {OrdersPort} {ordersFile}", OrdersPort);
            // pyftpdlib serves FtpDir as its root with one login; -w allows writes, which an
            // upload to it needs.
            Start("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {FtpPort} -u {User} -P {Pass} -d {FtpDir} -w", FtpPort);
            // SFTP listens on the fixed port 22 rather than a free one.
            if (sftp) Start("rclone", $"serve sftp {SftpDir} --addr 127.0.0.1:22 --dir-cache-time 0s --user {User} --pass {Pass}", 22);
        }

        public string ShopUrl => "http://127.0.0.1:" + ShopPort;
        public string OrdersUrl => $"http://127.0.0.1:{OrdersPort}/orders";
        /// <summary>
        /// Ends at "order=" with no value, so an order number can be appended straight after it.
        /// </summary>
        public string StatusUrl => $"http://127.0.0.1:{OrdersPort}/status?order=";
        public string FtpServer => "127.0.0.1:" + FtpPort;

        /// <summary>A list as the shop holds it now, such as Shop("orders").</summary>
        public JArray Shop(string resource)
        {
            using (var client = new WebClient())
            {
                client.Headers["X-Shopify-Access-Token"] = Token;
                // The reply holds the list under a key named after the resource, so
                // Shop("customers") reads ["customers"]; limit=250 asks for up to 250 items.
                return (JArray)JObject.Parse(client.DownloadString($"{ShopUrl}/admin/api/2024-01/{resource}.json?limit=250"))[resource];
            }
        }

        /// <summary>Settings as a user saves them before a run against these servers.</summary>
        public void SaveSettings()
        {
            // Resetting first ensures no values from an earlier test survive; only the seven
            // fields below are then set.
            Ui.ResetSettings();
            Settings1.Default.URL = ShopUrl;
            Settings1.Default.Token = Token;
            Settings1.Default.FTPServer = FtpServer;
            Settings1.Default.Username = User;
            Settings1.Default.Password = Pass;
            Settings1.Default.APIURL = OrdersUrl;
            Settings1.Default.OrderStatusURL = StatusUrl;
            Settings1.Default.Save();
        }

        private void Start(string file, string arguments, int port)
        {
            // Going through sh with exec replaces the shell with the server itself, so the Process
            // recorded here is the server and Kill stops it. All output is discarded.
            var process = Process.Start(new ProcessStartInfo("/bin/sh", $"-c \"exec {file} {arguments} >/dev/null 2>&1\"") { UseShellExecute = false });
            processes.Add(process);
            // Tries to connect every 100 ms for up to 15 seconds.
            for (DateTime end = DateTime.Now.AddSeconds(15); ; Thread.Sleep(100))
            {
                // The filter swallows a refused connection only while time remains and the process
                // is alive. After a timeout or an early exit, the SocketException escapes and the
                // constructor fails.
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException) when (DateTime.Now < end && !process.HasExited) { }
            }
        }

        public void Dispose()
        {
            foreach (var process in processes)
            {
                // Errors are ignored, such as a process that has already exited; each wait is
                // capped at 5 seconds.
                try { process.Kill(); process.WaitForExit(5000); } catch { }
            }
            // Deletion is recursive, so whatever the servers or the program wrote into these
            // folders goes too.
            foreach (var folder in folders) Directory.Delete(folder, true);
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped so the server can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private string NewFolder()
        {
            // A random name under the temp path keeps each instance's folders apart.
            folders.Add(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quanodex-" + Path.GetRandomFileName())).FullName);
            return folders[folders.Count - 1];
        }

        private static string FindStubs()
        {
            // Walks up from the test binaries' folder until a parent holds
            // stubs/shopify_server.py.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "shopify_server.py"))) return Path.Combine(dir.FullName, "stubs");
            // Reached only after the filesystem root has been checked.
            throw new DirectoryNotFoundException("stubs/ not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
