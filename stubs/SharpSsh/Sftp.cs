// Stand-in for the SharpSsh library, which no package registry here serves: the Sftp members that
// QuanoDex calls, handed on to SSH.NET's SftpClient.
using System.Collections;
using System.IO;
using System.Linq;
using Renci.SshNet;

namespace SharpSsh
{
    public class Sftp
    {
        private readonly string host;
        private readonly string user;
        private SftpClient client;

        public Sftp(string host, string user)
        {
            this.host = host;
            this.user = user;
        }

        public string Password { get; set; }

        public bool Connected => client != null && client.IsConnected;

        /// <summary>Opens the session on port 22 with the password login.</summary>
        public void Connect()
        {
            client = new SftpClient(host, 22, user, Password);
            client.Connect();
        }

        /// <summary>The names of the regular files in a remote folder.</summary>
        public ArrayList GetFileList(string path)
        {
            return new ArrayList(client.ListDirectory(path).Where(f => f.IsRegularFile).Select(f => f.Name).ToList());
        }

        public void Mkdir(string path)
        {
            client.CreateDirectory(path);
        }

        public void Delete(string path)
        {
            client.DeleteFile(path);
        }

        public void Put(string localPath, string remotePath)
        {
            using (var file = File.OpenRead(localPath))
            {
                client.UploadFile(file, remotePath, true);
            }
        }

        public void Get(string remotePath, string localPath)
        {
            using (var file = File.Create(localPath))
            {
                client.DownloadFile(remotePath, file);
            }
        }

        public void Close()
        {
            client.Dispose();
            client = null;
        }
    }
}
