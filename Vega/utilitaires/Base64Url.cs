using System;

namespace utilitaires
{
    public static class Base64Url
    {
        /// <summary>
        /// Décode du base64 « url » ('-' et '_' au lieu de '+' et '/', sans '=' final)
        /// </summary>
        public static byte[] FromBase64UrlString(this string Text)
        {
            string base64 = Text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}
