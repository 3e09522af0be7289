using System;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Adresse d'un serveur : schéma://utilisateur:mot de passe@hôte:port/chemin
    /// </summary>
    [Serializable]
    public class VNWURL
    {
        public string Scheme { get; set; } = "";
        public string Host { get; set; } = "";
        public int Port { get; set; }
        public string User { get; set; } = "";
        public string Password { get; set; } = "";
        public string Path { get; set; } = "";

        public VNWURL()
        {
        }

        public VNWURL(string url)
        {
            string rest = url ?? "";
            int i = rest.IndexOf("://", StringComparison.Ordinal);
            if (i >= 0)
            {
                Scheme = rest.Substring(0, i);
                rest = rest.Substring(i + 3);
            }
            int slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                Path = Uri.UnescapeDataString(rest.Substring(slash + 1));
                rest = rest.Substring(0, slash);
            }
            // The path is removed first, so an @ in the path is not counted. The last @ is used,
            // so an unescaped @ in the password stays with the credentials.
            int at = rest.LastIndexOf('@');
            if (at >= 0)
            {
                string credentials = rest.Substring(0, at);
                rest = rest.Substring(at + 1);
                int colon = credentials.IndexOf(':');
                User = Uri.UnescapeDataString(colon >= 0 ? credentials.Substring(0, colon) : credentials);
                Password = colon >= 0 ? Uri.UnescapeDataString(credentials.Substring(colon + 1)) : "";
            }
            // Credentials are gone by this point, so a colon in the password is not read as a
            // port. A port that is not a number, or is empty, makes Convert.ToInt32 throw.
            int port = rest.LastIndexOf(':');
            if (port >= 0)
            {
                Port = Convert.ToInt32(rest.Substring(port + 1));
                rest = rest.Substring(0, port);
            }
            Host = rest;
        }

        public VNWURL Clone()
        {
            // A shallow copy is enough because every member is a string or an int.
            return (VNWURL)MemberwiseClone();
        }

        private string Build(string password)
        {
            // The password arrives already escaped or masked. An empty User drops the whole
            // credentials part, even when a password is set.
            string credentials = User == "" ? "" : Uri.EscapeDataString(User) + (password == "" ? "" : ":" + password) + "@";
            // A "/" always follows the host, even when Path is empty, and Path is written without
            // escaping.
            return string.Format("{0}{1}{2}{3}/{4}", Scheme == "" ? "" : Scheme + "://", credentials, Host, Port > 0 ? ":" + Port : "", Path);
        }

        public override string ToString()
        {
            return Build(Uri.EscapeDataString(Password ?? ""));
        }

        /// <summary>
        /// L'adresse sans le mot de passe, pour les journaux
        /// </summary>
        public string ToSecureString()
        {
            return Build(string.IsNullOrEmpty(Password) ? "" : "****");
        }
    }
}
