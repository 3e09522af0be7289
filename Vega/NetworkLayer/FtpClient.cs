/*
 * This is an FTP client built on FtpWebRequest. Every operation builds a new request from the
 * current URL and the optional proxy. Login asks for the working directory only to see whether the
 * server accepts the credentials. GetFileList returns the trimmed lines of a name listing.
 * Download and Upload copy whole streams between the server and a local file. Close holds no state
 * to release.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using TemplateObjet;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Client FTP : liste, télécharge et dépose les fichiers du dossier de l'adresse
    /// </summary>
    public class FtpClient
    {
        private readonly string _Proxy;

        public VNWURL URL { get; set; } = new VNWURL();

        public FtpClient(string Proxy)
        {
            _Proxy = Proxy;
        }

        private FtpWebRequest Request(string File, string Method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}{1}/{2}{3}", URL.Host, URL.Port > 0 ? ":" + URL.Port : "", URL.Path.Trim('/') == "" ? "" : URL.Path.Trim('/') + "/", File));
            request.Method = Method;
            // An empty user name logs in as anonymous.
            request.Credentials = new NetworkCredential(URL.User == "" ? "anonymous" : URL.User, URL.Password);
            // An empty proxy sets Proxy to null, so the request goes out directly.
            request.Proxy = string.IsNullOrEmpty(_Proxy) ? null : new WebProxy(_Proxy);
            return request;
        }

        public void Login(ProgressTraitment Traitment)
        {
            Traitment.CancelCheck();
            // The response is disposed at once; only success or an exception matters here.
            using (Request("", WebRequestMethods.Ftp.PrintWorkingDirectory).GetResponse())
            {
            }
        }

        public IEnumerable<string> GetFileList(ProgressTraitment Traitment)
        {
            List<string> files = new List<string>();
            using (StreamReader reader = new StreamReader(Request("", WebRequestMethods.Ftp.ListDirectory).GetResponse().GetResponseStream()))
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    files.Add(line.Trim());
            return files;
        }

        public void Download(ProgressTraitment Traitment, string RemoteName, string LocalPath)
        {
            Traitment.CancelCheck();
            using (Stream source = Request(RemoteName, WebRequestMethods.Ftp.DownloadFile).GetResponse().GetResponseStream())
            using (Stream target = File.Create(LocalPath))
                source.CopyTo(target);
        }

        public void Upload(ProgressTraitment Traitment, string LocalPath, string RemoteName)
        {
            Traitment.CancelCheck();
            FtpWebRequest request = Request(RemoteName, WebRequestMethods.Ftp.UploadFile);
            using (Stream target = request.GetRequestStream())
            using (Stream source = File.OpenRead(LocalPath))
                source.CopyTo(target);
            // The upload is confirmed only after the request stream is closed and the server's
            // response is read.
            request.GetResponse().Close();
        }

        public void Close()
        {
        }
    }
}
