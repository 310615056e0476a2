/*
 * Works with an SFTP server through SharpSsh, using the URL, user name and password reloaded from
 * application settings at the start of each operation. Each method opens its own connection, does
 * its work and closes it, so no connection is shared between calls. DownloadFile copies every name
 * listed at the server root into the user's application-data folder and records the local paths in
 * listImportFile. MoveFile and MoveHistoryLogFile upload a local file after creating a target
 * folder and deleting an older remote file. Errors are logged or swallowed, never thrown to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpSsh;
using System.Collections;

namespace QuanoDex
{
    public class SshConnectSFtp
    {
        public List<string> listImportFile { get; set; }
        public List<string> listPayrollFile { get; set; }

        /// <summary>
        /// Creates the application-data folder if it is missing, because DownloadFile writes its
        /// copies there.
        /// </summary>
        public SshConnectSFtp()
        {
            if (!Directory.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));
            }
        }

        /// <summary>
        /// Sets isConnected from the connection state right after connecting. If creating the
        /// client or Connect throws, the exception is caught and logged, and the flag keeps the
        /// caller's value.
        /// </summary>
        public void Connect(ref Boolean isConnected)
        {

            try
            {
                Settings1.Default.Reload();
                Sftp sftp = new Sftp(QuanoDex.Settings1.Default.URL, QuanoDex.Settings1.Default.Username);
                sftp.Password = QuanoDex.Settings1.Default.Password;
                sftp.Connect();
                isConnected = sftp.Connected;

                ArrayList _files = new ArrayList();
                try
                {
                    _files = sftp.GetFileList("/home");
                }
                catch { }

                Settings1.Default.Reload();

                try
                {
                    _files = sftp.GetFileList("/");
                }
                catch { }
                try
                {
                    _files = sftp.GetFileList("/");
                }
                catch { }

                sftp.Close();
            }
            catch(Exception ex)
            {
                RalriLio.Logs.Log.Add(ex);
            }

        }
        /// <summary>
        /// Uploads the local file at path to toPath after creating a relative "success" directory
        /// and deleting oldFile; an empty oldFile skips the delete. Failures of Mkdir, as when the
        /// folder already exists, and of Delete are ignored so that the upload is still tried.
        /// </summary>
        public void MoveFile(string path, string toPath,string oldFile)
        {
            try
            {
                Settings1.Default.Reload();
                Sftp sftp = new Sftp(QuanoDex.Settings1.Default.URL, QuanoDex.Settings1.Default.Username);
                
                sftp.Password = QuanoDex.Settings1.Default.Password;
                sftp.Connect();
                try
                {
                    sftp.Mkdir("success");
                }
                catch { }
                try
                {
                    if (oldFile != "")
                        sftp.Delete(oldFile);
                }
                catch { }
                // The finally block closes the connection even when Put throws; that exception
                // then reaches the outer catch and is logged.
                try
                {
                    sftp.Put(path, toPath);
                }
                finally
                {
                    sftp.Close();
                }
            }
            catch(Exception ex)
            {
                RalriLio.Logs.Log.Add(ex);
            }
        }
        /// <summary>
        /// Follows the same steps as MoveFile with a "historyLog" directory, then deletes the local
        /// file at path. The local delete runs only if Put succeeded, since a Put failure skips to
        /// the outer catch, and a failed delete is ignored.
        /// </summary>
        public void MoveHistoryLogFile(string path, string toPath, string oldFile)
        {
            try
            {
                Settings1.Default.Reload();
                Sftp sftp = new Sftp(QuanoDex.Settings1.Default.URL, QuanoDex.Settings1.Default.Username);
                
                sftp.Password = QuanoDex.Settings1.Default.Password;
                sftp.Connect();
                try
                {
                    sftp.Mkdir("historyLog");
                }
                catch { }
                try
                {
                    if (oldFile != "")
                        sftp.Delete(oldFile);
                }
                catch { }
                try
                {
                    sftp.Put(path, toPath);
                }
                finally
                {
                    sftp.Close();
                }
                try
                {
                    System.IO.File.Delete(path);
                }
                catch { }
            }
            catch(Exception ex)
            {
                RalriLio.Logs.Log.Add(ex);
            }
        }
        public void DownloadFile()
        {
            try
            {
                // Both lists are replaced first, so a failure before the loop leaves them empty
                // rather than holding an earlier run's results.
                listImportFile = new List<string>();
                listPayrollFile = new List<string>();
                Settings1.Default.Reload();
                Sftp sftp = new Sftp(QuanoDex.Settings1.Default.URL, QuanoDex.Settings1.Default.Username);
                sftp.Password = QuanoDex.Settings1.Default.Password;
                
                sftp.Connect();

                ArrayList _files = new ArrayList();

                Settings1.Default.Reload();

                try
                {
                    // A failed listing is ignored and leaves _files empty, so nothing is
                    // downloaded.
                    _files = sftp.GetFileList("/");
                }
                catch { }

                for (int i = 0; i < _files.Count; i++)
                {
                    string file = _files[i].ToString();
                    // Skips names that resolve outside the application-data folder, such as
                    // "..\x", or to the folder itself, which also covers "." and ".." entries if
                    // the listing returns them.
                    if (!IsInsideFolder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), file))
                        continue;
                    // A failing Get is logged and that file skipped; the others are still fetched.
                    try
                    {
                        // A local path is added to listImportFile only after its Get returns
                        // without an exception.
                        sftp.Get("/" + file, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + file);
                        listImportFile.Add(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + file);
                    }
                    catch (Exception ex)
                    {
                        RalriLio.Logs.Log.Add(ex);
                    }
                }
                
                sftp.Close();
            }
            catch(Exception ex)
            {
                RalriLio.Logs.Log.Add(ex);
            }


        }

        /// <summary>
        /// Performs the same check as Methods.IsInsideFolder: true only when folder\fileName
        /// resolves strictly below folder, comparing without regard to case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            string basePath = Path.GetFullPath(folder + "\\");
            string fullPath = Path.GetFullPath(folder + "\\" + fileName);
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

    }

    public struct SshConnectionInfo
    {
        public string Host;
        public string User;
        public string Pass;
        public string IdentityFile;
    }

}
