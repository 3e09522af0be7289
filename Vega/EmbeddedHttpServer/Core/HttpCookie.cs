using System.Text;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Un cookie à transmettre avec la réponse.
    /// </summary>
    public class HttpCookie
    {
        public readonly string Name;
        public readonly string Value;
        public readonly bool IsSecure;
        public readonly int MaxAge;
        public readonly string Path;

        public HttpCookie(string name, string value, bool isSecure, int maxAge, string path)
        {
            Name = name;
            Value = value;
            IsSecure = isSecure;
            MaxAge = maxAge;
            Path = path;
        }

        /// <summary>
        /// Ajoute l'entête Set-Cookie de ce cookie ; sans durée, le cookie vit le temps de la session du navigateur.
        /// </summary>
        public void RenderCookie(StringBuilder sb)
        {
            sb.Append("Set-Cookie: ").Append(Name).Append('=').Append(Value);
            if (Path != null)
                sb.Append("; Path=").Append(Path);
            if (MaxAge > 0)
                sb.Append("; Max-Age=").Append(MaxAge);
            if (IsSecure)
                sb.Append("; Secure");
            sb.Append("\r\n");
        }
    }
}
