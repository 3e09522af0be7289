using System;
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
    /// La fenêtre d'une page de l'interface web ; elle en montre l'adresse chez le réplicateur connecté
    /// </summary>
    public class WebViewer : AvForm.VForm
    {
        public WebViewer(ParamWebIU Page)
        {
            Text = Page.Title;
            Controls.Add(new TextBox { Dock = DockStyle.Top, ReadOnly = true, Text = Page.Url(LienSGBDM.SGBDM.Replicateur.WebAPI ?? new Uri("http://localhost/")).ToString() });
        }
    }
}
