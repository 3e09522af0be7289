using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography.Xml;
using System;

namespace IOLicence.Distribution
{
    public class DistributionSignature
    {
        /// <summary>
        /// Signs with the VEGA private key and throws ArgumentException if that key is absent.
        /// </summary>
        public static void Sign(string Filename)
        {
            Sign(Filename, null);

        }
        public static void Sign(string Filename, RSACryptoServiceProvider PrivateKey)
        {
            // on initialise le PrivateKey sur l'instance de PrivateKey passé en paramètres.  Si il n'y a pas
            // d'instance de PrivateKey passé en paramètres
            // on tente d'utiliser la clée privée principale de VEGA 
            if (PrivateKey == null)
            {
                if (IOLicence.VEGAPrivateKey == null)
                {
                    throw new ArgumentException(LoadResources.LoadPack.Translate("La clé privée principale est introuvable !"));
                }
                PrivateKey = IOLicence.VEGAPrivateKey;
            }
            
                // on crée un objet XML DOM à partir du fichier à signer
                XmlDocument doc = new XmlDocument();
                // Whitespace is kept so the digest matches the one the loader computes, since the
                // loader also preserves whitespace.
                doc.PreserveWhitespace = true;
                doc.Load(Filename);

                // on supprime toute signature déjà présente dans le document
                foreach (XmlNode child in doc.DocumentElement)
                {
                    XmlNode node = child;
                    while (node != null && node.LocalName == "Signature")
                    {
                        XmlNode toRemove = node;
                        node = node.NextSibling;
                        doc.DocumentElement.RemoveChild(toRemove);
                    }
                }

                // on crée un objet SignedXml avec signature et on affecte la clef privée
                SignedXml signedXml = new SignedXml(doc);
                signedXml.SigningKey = PrivateKey;

                // on crée une référence à utiliser :  l'URI spécifique et des transformations spécifiques.
                // les transformations déterminent l'interprétation faite de la signature.
                Reference reference = new Reference();
                // An empty URI signs the whole document. The loader requires exactly one reference
                // of this form.
                reference.Uri = "";

                // on ajoute une transformation à la référence indiquant ce que signifie l'empreinte électronique cryptographique.  
                XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                // The signature element is appended inside the document it signs. This transform
                // excludes it from the digest so that verification still matches.
                reference.AddTransform(env);

                // on ajoute la référence à l'objet SignedXml et on calcule la signature
                signedXml.AddReference(reference);
                signedXml.ComputeSignature();

                // on prend le résultat XML de la signature en utilisant la signification de référence donnée.
                XmlElement xmlDigitalSignature = signedXml.GetXml();

                // on ajoute le XML de la signature numérique au document chargé préalablement
                doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));
                // The file is overwritten in place with the signed content.
                doc.Save(Filename);
            
        }
    }
}
