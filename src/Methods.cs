/*
 * Fetches files from an FTP server into the user's application-data folder, and also uploads a
 * fixed-name archive, lists a directory, creates a directory and deletes a file. The constructor
 * stores the server, credentials and folder that GetGJEFileDownload uses. That method calls
 * GetFileList for the names, then DownloadFileUsingWebClient for each one, and records the
 * successful downloads in two parallel public lists. The other public methods take their server
 * and credentials as arguments instead of reading the fields. Each method catches its own
 * exceptions, and most of them log and report failure through a false or null return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace QuanoDex
{
    public class Methods
    {
        private string URL;
        private string User;
        private string Pass;
        /// <summary>
        /// Remote subfolder under the FTP root; an empty value means the root itself.
        /// </summary>
        private string Folder = "";
        /// <summary>
        /// Full local paths of the files downloaded by the last GetGJEFileDownload call, kept
        /// index-aligned with listSortName.
        /// </summary>
        public List<string> listImportFile = new List<string>();
        /// <summary>
        /// Bare remote file names, in the same order as listImportFile, so entry i of each list
        /// refers to the same file.
        /// </summary>
        public List<string> listSortName = new List<string>();

        public Methods(string URL, string User, string Pass, string Folder)
        {
            this.URL = URL;
            this.User = User;
            this.Pass = Pass;
            this.Folder = Folder;
        }

        /// <summary>
        /// Leaves URL, User and Pass null, so GetGJEFileDownload has no server to use; the other
        /// methods take their connection details as arguments.
        /// </summary>
        public Methods()
        {
        }

        public void GetGJEFileDownload()
        {
            try
            {
                Settings1.Default.Reload();
                // Fresh lists on each run, so earlier results are replaced rather than appended
                // to, and a failure before the loop leaves both lists empty.
                listImportFile = new List<string>();
                listSortName = new List<string>();
                string[] files = GetFileList(URL, User, Pass, Folder);
                // A null result means the listing failed and was already logged, so nothing is
                // downloaded.
                if (files != null && files.Length > 0)
                {
                    Boolean flg = false;
                    for (int i = 0; i < files.Length; i++)
                    {
                        // Each name is tried at most twice. A name whose second attempt also fails
                        // is left out of both lists, and the loop moves on to the next name.
                        flg = DownloadFileUsingWebClient(URL, User, Pass, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), files[i], Folder);
                        if (flg)
                        {
                            listImportFile.Add(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + files[i]);
                            listSortName.Add(files[i]);
                        }
                        else
                        {
                            flg = DownloadFileUsingWebClient(URL, User, Pass, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), files[i], Folder);
                            if (flg)
                            {
                                listImportFile.Add(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + files[i]);
                                listSortName.Add(files[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RalriLio.Logs.Log.Add(ex);
            }
        }

        public Boolean DownloadFileUsingWebClient(string ftpServerIP, string ftpUserID, string ftpPassword, string filePath, string fileName,string folderPath)
        {

            try
            {
                WebClient webClient = new WebClient();
                webClient.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                if (!string.IsNullOrEmpty(folderPath)) folderPath = "/" + folderPath;
                // This check runs before any network traffic; a rejected name lands in the catch
                // below and yields false.
                if (!IsInsideFolder(filePath, fileName))
                    throw new IOException("The file name does not resolve to a location inside the download folder: " + fileName);
                // The whole file is read into memory before the local file is opened, so a failed
                // transfer does not touch the local copy.
                byte[] fileData = webClient.DownloadData("ftp://" + ftpServerIP + folderPath + "/" + fileName);
                // FileMode.Create overwrites any earlier local file with the same name.
                FileStream file = new FileStream(filePath + "\\" + fileName, FileMode.Create);
                file.Write(fileData, 0, fileData.Length);
                file.Close();
                webClient.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                RalriLio.Logs.Log.Add(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when folder\fileName resolves strictly below folder, comparing without
        /// regard to case. With folder C:\Data, "a.txt" resolves to C:\Data\a.txt and passes, while
        /// "..\a.txt" resolves to C:\a.txt and fails. An empty name resolves to the folder itself,
        /// whose length equals basePath, so it fails too.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            string basePath = Path.GetFullPath(folder + "\\");
            string fullPath = Path.GetFullPath(folder + "\\" + fileName);
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public Boolean UploadFileToFtpSite(string ftpServerIP, string ftpUserID, string ftpPassword, string filePath, string folderPath)
        {

            try
            {
                WebClient webClient = new WebClient();
                webClient.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                if (!string.IsNullOrEmpty(folderPath)) folderPath = "/" + folderPath;
                // The remote name is always catsync.zip in the given folder, whatever the local
                // file at filePath is called.
                webClient.UploadFile("ftp://" + ftpServerIP + folderPath + "/catsync.zip", filePath);
                webClient.Dispose();
                
                return true;
            }
            catch (Exception ex)
            {
                RalriLio.Logs.Log.Add(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the names from an FTP name listing of folderFile, or of the root when folderFile
        /// is empty, or null if the request fails. An empty listing gives an array holding one
        /// empty string, because Split on an empty string returns one element.
        /// DownloadFileUsingWebClient then rejects that empty name in its folder check.
        /// </summary>
        public string[] GetFileList(string ftpServerIP, string ftpUserID, string ftpPassword, string folderFile)
        {
            string[] downloadFiles;
            StringBuilder result = new StringBuilder();
            try
            {
                FtpWebRequest ftp;
                if (!string.IsNullOrEmpty(folderFile))
                {
                     ftp = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/" + folderFile+ "/"));
                }
                else
                {
                     ftp = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/"));
                }
                ftp.UseBinary = true;
                ftp.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                ftp.Method = WebRequestMethods.Ftp.ListDirectory;
                WebResponse response = ftp.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());
                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                // Drops the final newline so that Split yields no trailing empty name; "a\nb\n"
                // becomes "a\nb" and splits into two names.
                if (result.ToString().Length > 0)
                {
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);
                }
                reader.Close();
                response.Close();
                downloadFiles = result.ToString().Split('\n');
            }
            catch (WebException ex)
            {
                RalriLio.Logs.Log.Add(ex);
                downloadFiles = null;
            }
            catch(Exception ex)
            {
                RalriLio.Logs.Log.Add(ex);
                downloadFiles = null;
            }
            return downloadFiles;
        }

        public void CreateFolder(string sURL,string sUser,string sPass)
        {
            try
            {
                Settings1.Default.Reload();
                
                FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri(sURL));
                ftpWebRequest.Credentials = new NetworkCredential(sUser, sPass);
                ftpWebRequest.KeepAlive = false;
                ftpWebRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
                FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse();
                response.Close();
            }
            catch
            {
            }
        }

        public Boolean Remove(string FileNameFTP, string sURL, string sUser, string sPass, string Folder)
        {
            try
            {
                Settings1.Default.Reload();
                if (!string.IsNullOrEmpty(Folder)) Folder = Folder + "/";
                FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + sURL + "/" + Folder + FileNameFTP));
                ftpWebRequest.Credentials = new NetworkCredential(sUser, sPass);
                ftpWebRequest.KeepAlive = false;
                ftpWebRequest.Method = WebRequestMethods.Ftp.DeleteFile;
                FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse();
                response.Close();
                return true;
            }
            catch (Exception ex)
            {
                RalriLio.Logs.Log.Add(ex, "Failed to remove the file");
                return false;
            }

        }

    }
}
