/*
 * Reads and writes a user's settings as Param elements under the XML root. Each element is keyed
 * by its Section and Key attributes and holds the value as text. Setting a value saves the whole
 * file at once.
 */
using System;
using System.Globalization;
using System.Xml;

namespace TemplateObjet
{
    public partial class UtilisateurParam
    {
        private XmlElement Element(string Section, string Key)
        {
            // A linear scan that returns the first match; Section and Key are compared
            // case-sensitively.
            foreach (XmlElement element in _Document.DocumentElement.ChildNodes)
                if (element.GetAttribute("Section") == Section && element.GetAttribute("Key") == Key)
                    return element;
            return null;
        }

        public object GetParam(string Section, string Key, object DefaultValue)
        {
            XmlElement element = Element(Section, Key);
            // A stored value comes back as a string whatever type was set, so an int 5 is read
            // back as "5". Only a missing entry returns DefaultValue unchanged.
            return element == null ? DefaultValue : element.InnerText;
        }

        /// <summary>
        /// Range la valeur et enregistre le fichier
        /// </summary>
        public void SetParam(string Section, string Key, object Value)
        {
            XmlElement element = Element(Section, Key);
            if (element == null)
            {
                element = (XmlElement)_Document.DocumentElement.AppendChild(_Document.CreateElement("Param"));
                element.SetAttribute("Section", Section);
                element.SetAttribute("Key", Key);
            }
            element.InnerText = Convert.ToString(Value, CultureInfo.InvariantCulture);
            SauveXml();
        }
    }
}
