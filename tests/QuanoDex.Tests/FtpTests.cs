/*
 * Runs the FTP and SFTP transfers against a local Servers instance and checks the results on disk.
 * Uploads and new folders are read back from the servers' own folders, and downloads from the
 * user's ApplicationData folder. Saved logins are read from Settings1 after a Reload from storage.
 * Some tests press the main form's connect button through btnConnectFTP_Click, while the others
 * call Methods and SshConnectSFtp directly. File names come from Unique, so tests sharing the
 * server folders and ApplicationData don't pick up each other's files, and the tests delete what
 * they downloaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QuanoDex.Tests
{
    public class FtpTests
    {
        /// <summary>
        /// Expected download paths are built as AppData + "\\" + name, joined with a backslash, so
        /// the assertions assume Windows paths.
        /// </summary>
        static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Gives "qd-", then the first 8 of the GUID's 32 hex digits, then the suffix. For example,
        /// Unique(".gje") gives qd-, eight random hex digits, then .gje.
        /// </summary>
        static string Unique(string suffix) => "qd-" + Guid.NewGuid().ToString("N").Substring(0, 8) + suffix;

        /// <summary>
        /// Writes the content to a new uniquely named .txt in the temp folder and returns its full
        /// path, for use as the local side of an upload.
        /// </summary>
        static string LocalFile(string content)
        {
            string path = Path.Combine(Path.GetTempPath(), Unique(".txt"));
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void FtpTestConnectionSavesServerAndLogin()
        {
            using (var servers = new Servers())
            using (var form = Ui.Open())
            {
                Ui.ResetSettings();
                Ui.Get<TextBox>(form, "txtFTPServer").Text = servers.FtpServer;
                Ui.Get<TextBox>(form, "txtUserFTP").Text = Servers.User;
                Ui.Get<TextBox>(form, "txtPassFTP").Text = Servers.Pass;
                // The port goes in as text and is expected back as the string "21" in
                // Settings1.Port.
                Ui.Get<TextBox>(form, "txtPortFTp").Text = "21";

                // The assertion after this requires exactly one message, the success text, and no
                // error before it.
                var messages = Ui.Run(form, "btnConnectFTP_Click", m => true);

                Assert.Equal(new[] { "FTP Site Connected Successfully" }, messages);
                // Reload re-reads the stored settings, so the next assertion proves the values
                // were saved, not just set in memory.
                Settings1.Default.Reload();
                // isFTP must be true after an FTP connect, alongside the server, user, password
                // and port typed into the form.
                Assert.Equal(new object[] { servers.FtpServer, Servers.User, Servers.Pass, "21", true },
                    new object[] { Settings1.Default.FTPServer, Settings1.Default.Username, Settings1.Default.Password, Settings1.Default.Port, Settings1.Default.isFTP });
            }
        }

        [Fact]
        public void MethodsUploadListDownloadAndRemoveFiles()
        {
            using (var servers = new Servers())
            {
                var methods = new Methods();
                // The local file is a .txt, yet it must arrive in the FTP root as catsync.zip, so
                // the remote name does not follow the local one.
                Assert.True(methods.UploadFileToFtpSite(servers.FtpServer, Servers.User, Servers.Pass, LocalFile("catalog"), ""));
                Assert.Equal("catalog", File.ReadAllText(Path.Combine(servers.FtpDir, "catsync.zip")));

                methods.CreateFolder($"ftp://{servers.FtpServer}/in", Servers.User, Servers.Pass);
                string[] names = { Unique(".gje"), Unique(".gje") };
                // The files are written straight into the server's folder, bypassing FTP, so the
                // next assertion tests GetFileList on its own.
                foreach (string name in names) File.WriteAllText(Path.Combine(servers.FtpDir, "in", name), "entry " + name);
                // Both sides are sorted because the listing order is not part of what is checked.
                Assert.Equal(names.OrderBy(n => n), methods.GetFileList(servers.FtpServer, Servers.User, Servers.Pass, "in").OrderBy(n => n));

                // This constructor binds server, login and folder, so GetGJEFileDownload is called
                // with no arguments.
                var download = new Methods(servers.FtpServer, Servers.User, Servers.Pass, "in");
                download.GetGJEFileDownload();
                Assert.Equal(names.OrderBy(n => n), download.listSortName.OrderBy(n => n));
                // This assertion is not sorted: listImportFile must hold the ApplicationData path
                // of each name in the same order as listSortName.
                Assert.Equal(download.listSortName.Select(n => AppData + "\\" + n), download.listImportFile);
                foreach (string name in names)
                {
                    Assert.Equal("entry " + name, File.ReadAllText(Path.Combine(AppData, name)));
                    File.Delete(Path.Combine(AppData, name));
                }

                // Remove reports success with true, and the file must then be gone from the server
                // folder.
                Assert.True(methods.Remove(names[0], servers.FtpServer, Servers.User, Servers.Pass, "in"));
                Assert.False(File.Exists(Path.Combine(servers.FtpDir, "in", names[0])));
            }
        }

        [Fact]
        public void SftpCallsMoveAndDownloadFiles()
        {
            using (var servers = new Servers(sftp: true))
            {
                Ui.ResetSettings();
                // SshConnectSFtp is given no host or login, so the test saves them to Settings1
                // before creating it.
                Settings1.Default.URL = "127.0.0.1";
                Settings1.Default.Username = Servers.User;
                Settings1.Default.Password = Servers.Pass;
                Settings1.Default.Save();
                var sftp = new SshConnectSFtp();
                bool connected = false;
                // Success is reported through the ref flag, not by a return value.
                sftp.Connect(ref connected);
                Assert.True(connected);

                File.WriteAllText(Path.Combine(servers.SftpDir, "old.csv"), "old");
                string payroll = LocalFile("payroll");
                // MoveFile uploads into success/payroll.csv, a folder the server did not have, and
                // deletes old.csv from the server. The local file must remain, as the assertions
                // below check.
                sftp.MoveFile(payroll, "success/payroll.csv", "old.csv");
                Assert.Equal("payroll", File.ReadAllText(Path.Combine(servers.SftpDir, "success", "payroll.csv")));
                Assert.False(File.Exists(Path.Combine(servers.SftpDir, "old.csv")));
                Assert.True(File.Exists(payroll));

                string log = LocalFile("history");
                // Unlike MoveFile, MoveHistoryLogFile must delete the local file after the upload;
                // here the name of a remote file to remove is empty.
                sftp.MoveHistoryLogFile(log, "historyLog/history.txt", "");
                Assert.Equal("history", File.ReadAllText(Path.Combine(servers.SftpDir, "historyLog", "history.txt")));
                Assert.False(File.Exists(log));

                string name = Unique(".csv");
                File.WriteAllText(Path.Combine(servers.SftpDir, name), "import me");
                // DownloadFile takes no folder. The SFTP root now holds only this regular file,
                // since old.csv was deleted and the uploads went to subfolders, so listImportFile
                // must have exactly one entry.
                sftp.DownloadFile();
                Assert.Equal(new[] { AppData + "\\" + name }, sftp.listImportFile);
                Assert.Equal("import me", File.ReadAllText(Path.Combine(AppData, name)));
                File.Delete(Path.Combine(AppData, name));
            }
        }

        [Fact]
        public void FailedLoginsAreReportedAndSaveNothing()
        {
            using (var servers = new Servers(sftp: true))
            using (var form = Ui.Open())
            {
                Ui.ResetSettings();
                Ui.Get<TextBox>(form, "txtFTPServer").Text = servers.FtpServer;
                Ui.Get<TextBox>(form, "txtUserFTP").Text = Servers.User;
                // Server and user are right and only the password is wrong, so the failure comes
                // from the login itself.
                Ui.Get<TextBox>(form, "txtPassFTP").Text = "wrong";
                var messages = Ui.Run(form, "btnConnectFTP_Click", m => true);
                Assert.Equal(new[] { "Cannot connect to Ftp site. Please check the info and try again." }, messages);
                Settings1.Default.Reload();
                // A failed connect must save nothing: the server setting stays at its empty value
                // after a Reload from storage.
                Assert.Equal("", Settings1.Default.FTPServer);

                // A failed login must make GetFileList return null, rather than an empty list or
                // an exception.
                Assert.Null(new Methods().GetFileList(servers.FtpServer, Servers.User, "wrong", ""));

                Settings1.Default.URL = "127.0.0.1";
                Settings1.Default.Username = Servers.User;
                Settings1.Default.Password = "wrong";
                Settings1.Default.Save();
                bool connected = false;
                // With the wrong saved password, Connect must leave the flag false.
                new SshConnectSFtp().Connect(ref connected);
                Assert.False(connected);
            }
        }

        [Fact]
        public void FtpCallsRefuseEscapesAndReportMissingFiles()
        {
            using (var servers = new Servers())
            {
                var methods = new Methods();
                Directory.CreateDirectory(Path.Combine(servers.FtpDir, "in"));
                File.WriteAllText(Path.Combine(servers.FtpDir, "evil.txt"), "evil");
                string target = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Unique(""), "target")).FullName;
                // The name "../evil.txt" points one level above "in", where evil.txt really
                // exists, so following it would find a file. The download must return false, and
                // nothing may appear beside target in its fresh parent folder.
                Assert.False(methods.DownloadFileUsingWebClient(servers.FtpServer, Servers.User, Servers.Pass, target, "../evil.txt", "in"));
                Assert.False(File.Exists(Path.Combine(target, "..", "evil.txt")));

                // Removing a name the server folder lacks must return false, not throw.
                Assert.False(methods.Remove("missing.txt", servers.FtpServer, Servers.User, Servers.Pass, "in"));
            }
        }

        [Fact]
        public void SecondDownloadOnOneInstanceListsOnlyItsOwnFiles()
        {
            using (var servers = new Servers())
            {
                Directory.CreateDirectory(Path.Combine(servers.FtpDir, "in"));
                string first = Unique(".gje"), second = Unique(".gje");
                File.WriteAllText(Path.Combine(servers.FtpDir, "in", first), "1");
                var download = new Methods(servers.FtpServer, Servers.User, Servers.Pass, "in");
                download.GetGJEFileDownload();
                // First is removed from the server before the second call, so a second listing
                // that still names it must come from the earlier run.
                File.Delete(Path.Combine(servers.FtpDir, "in", first));
                File.WriteAllText(Path.Combine(servers.FtpDir, "in", second), "2");

                download.GetGJEFileDownload();

                // Each call must start its lists afresh: after the second run, only the second
                // file may be named.
                Assert.Equal(new[] { second }, download.listSortName);
                Assert.Equal(new[] { AppData + "\\" + second }, download.listImportFile);
                // Both downloads are deleted, because the first call already put the first file in
                // ApplicationData.
                File.Delete(Path.Combine(AppData, first));
                File.Delete(Path.Combine(AppData, second));
            }
        }
    }
}
