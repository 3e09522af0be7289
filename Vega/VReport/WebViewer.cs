using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace VReport
{
    /// <summary>
    /// Une page de l'interface web du réplicateur : son chemin, son titre et sa requête
    /// </summary>
    public class ParamWebIU
    {
        public string Path { get; }
        public string Title { get; }
        public string Query { get; }

        public ParamWebIU(string Path, string Title, string Query)
        {
            this.Path = Path;
            this.Title = Title;
            this.Query = Query;
        }

        public Uri Url(Uri Server)
        {
            return new UriBuilder(Server) { Path = Path, Query = Query }.Uri;
        }
    }

    /// <summary>
    /// La fenêtre d'une page de l'interface web du réplicateur connecté : son adresse, puis son texte (le contrôle
    /// WebBrowser de Mono n'affiche rien ici, la page est donc lue et montrée en texte, une ligne par rangée)
    /// </summary>
    public class WebViewer : AvForm.VForm
    {
        public TextBox Page { get; } = new TextBox { Dock = DockStyle.Fill, ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false };

        public WebViewer(ParamWebIU Page)
        {
            Text = Page.Title;
            Size = new System.Drawing.Size(800, 500);
            Uri url = Page.Url(LienSGBDM.SGBDM.Replicateur.WebAPI ?? new Uri("http://localhost/"));
            Controls.Add(this.Page);
            Controls.Add(new TextBox { Dock = DockStyle.Top, ReadOnly = true, Text = url.ToString() });
            try
            {
                string html = new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(url);
                html = Regex.Replace(Regex.Replace(html, "</(tr|h1|p|div)>", "\r\n", RegexOptions.IgnoreCase), "</td>", "\t", RegexOptions.IgnoreCase);
                this.Page.Text = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<title>.*?</title>", ""), "<[^>]+>", ""));
            }
            catch (System.Net.WebException ex)
            {
                this.Page.Text = ex.Message;
            }
        }
    }
}
