/*
 * Keeps one XML settings document per name, in a Vega subfolder of the user's application-data
 * folder. The constructor loads the file if it exists, or otherwise starts an empty
 * UtilisateurParam root. SauveXml writes the document back to the file.
 */
using System;
using System.IO;
using System.Xml;

namespace TemplateObjet
{
    /// <summary>
    /// Les réglages de confort d'un utilisateur sur ce poste, gardés dans un fichier XML local
    /// </summary>
    public partial class UtilisateurParam
    {
        private readonly XmlDocument _Document = new XmlDocument();

        public string Name { get; }

        public string Filename => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Vega", Name + ".xml");

        public UtilisateurParam(string Name)
        {
            this.Name = Name;
            if (File.Exists(Filename))
                _Document.Load(Filename);
            else
                _Document.AppendChild(_Document.CreateElement("UtilisateurParam"));
        }

        public void SauveXml()
        {
            // The folder is created first because the first save happens before any file exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Filename));
            _Document.Save(Filename);
        }
    }
}
