using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using LoadResources;
using logger;

namespace IOLicence.Distribution
{
    using static ULog;
	
    /// <summary>
    /// Only Data is serialised. The authentication state is ignored by both serialisers, so a file
    /// can never declare itself authenticated. Within this class, only ImportFromXml assigns that
    /// state, after checking the signature.
    /// </summary>
    [Serializable]
    public class DistributionFile<DataSet> where DataSet : new()
    {
        //! value qui signifie que la distribution à été authentifiée
        [System.NonSerialized, XmlIgnore]
        internal bool _Authentified = false;
        //! value qui signifie que la distribution à été authentifiée avec ce certificat
        [System.NonSerialized, XmlIgnore]
        X509Certificate2 _AuthenticateCert = null;

        /// <summary>
        /// Payload written as the content of the document. DataSet needs a parameterless
        /// constructor because the default constructor creates an empty one.
        /// </summary>
        public DataSet Data;

        #region Properties
        [XmlIgnore]
        public bool IsAuthentified
        {
            get
            {
                return _Authentified;
            }
        }
        //! renvoi le certificat valide correspondant à la signature utilisée
        [XmlIgnore]
        public X509Certificate2 Signataire
        {
            get
            {
                return _AuthenticateCert;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to deserialise.
        /// </summary>
        public DistributionFile()
        {
            Data = new DataSet();
        }
        public DistributionFile(DataSet DataToSave)
        {
            Data = DataToSave;
        }

        #endregion

        #region Export //------------------------------------------------------
        /// <summary>
        /// Exporte le fichier de distribution vers un flux de sortie
        /// </summary>
        /// <param name="St">flux de sortie</param>
        public void ExportToXml(Stream St)
        {
            // No signature is written here. Save signs the file afterwards by reloading it from
            // disk.
            XmlSerializer xmlS = new XmlSerializer(typeof(DistributionFile<DataSet>));
            xmlS.Serialize(St, this);
        }
        #endregion

        #region Import //------------------------------------------------------

        /// <summary>
        /// Importe le fichier de distribution depuis un flux d'entrée.
        /// La signature du fichier est vérifiée par les clefs publiques propres à
        /// l'archive de distribution VEGA
        /// </summary>
        /// <param name="Filename">fichier à ouvrir comme fichier de distribution</param>
        public static DistributionFile<DataSet> ImportFromStdAuthArchiveXml(string Filename)
        {
            // The file is closed in finally even when parsing or deserialisation throws.
            Stream St = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                return ImportFromStdAuthArchiveXml(St);
            }
            finally
            {
                St.Close();
            }
        }

        /// <summary>
        /// Importe le fichier de distribution depuis un flux d'entrée.
        /// La signature du fichier est vérifiée par les clefs publiques propres à
        /// l'archive de distribution VEGA
        /// </summary>
        /// <param name="St">flux à ouvrir comme fichier de distribution</param>
        public static DistributionFile<DataSet> ImportFromStdAuthArchiveXml(Stream St)
        {
            // Certificates registered under "DistributionArchive" are tried first, then the VEGA
            // public key.
            return ImportFromXml(St, IOLicence.GetPublicCertificates("DistributionArchive"), new RSACryptoServiceProvider[] { IOLicence.VEGAPublicKey });
        }

        /// <summary>
        /// Importe le fichier de distribution depuis un flux d'entrée. La signature du fichier est vérifiée par une des clefs publiques.
        /// </summary>
        /// <param name="St">fichier à ouvrir comme fichier de distribution</param>
        /// <param name="PublicKeys">vecteur de clefs publiques à tester pour la validation de la signature</param>
        public static DistributionFile<DataSet> ImportFromXml(Stream St, params RSACryptoServiceProvider[] PublicKeys)
        {
            // A null or empty key list falls back to the VEGA public key, so this overload always
            // has at least one key to try.
            if (PublicKeys == null || PublicKeys.Length < 1)
            {
                PublicKeys = new RSACryptoServiceProvider[] { IOLicence.VEGAPublicKey };
            }
            return ImportFromXml(St, null, PublicKeys);
        }

        /// <summary>
        /// Importe le fichier de distribution depuis un flux d'entrée. La signature du fichier est vérifiée par une des clefs publiques.
        /// </summary>
        /// <param name="St">fichier à ouvrir comme fichier de distribution</param>
        /// <param name="PublicCertificates">vecteur de certificats valides propre à vérifier la signature</param>        
        /// <param name="PublicKeys">vecteur de clefs publiques à tester pour la validation de la signature</param>
        public static DistributionFile<DataSet> ImportFromXml(Stream St, X509Certificate2[] PublicCertificates, RSACryptoServiceProvider[] PublicKeys)
        {
            // The position is recorded because the stream is read twice: once as an XmlDocument
            // for the signature check, then again by XmlSerializer. The stream must therefore be
            // seekable.
            long StreamStach = St.Position;

            bool Authentified2 = false;

            X509Certificate2 certSigning = null;

            //essai d'authentification           
            try
            {
                XmlDocument XMLDoc = new XmlDocument();
                // The digest covers the exact text of the document. Dropping whitespace would
                // change the digest and make a valid signature fail.
                XMLDoc.PreserveWhitespace = true;

                XMLDoc.Load(St);
                SignedXml signedXml = new SignedXml(XMLDoc);

                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
                
                //la signature est un enfant direct de l'élément racine
                XmlElement signatureElement = null;
                // Only a Signature element that is a direct child of the root and in the XML-DSig
                // namespace is considered. The first one found is used; a signature nested deeper
                // leaves the file unauthenticated.
                foreach (XmlNode child in XMLDoc.DocumentElement.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element && child.LocalName == "Signature" && child.NamespaceURI == SignedXml.XmlDsigNamespaceUrl)
                    {
                        signatureElement = (XmlElement)child;
                        break;
                    }
                }

                //on vérifie qu'il y a une signature
                if (signatureElement != null)
                {

                    // Any exception from here on is swallowed by the outer catch, and the file is
                    // then imported as not authenticated.
                    signedXml.LoadXml(signatureElement);

                    //la signature doit porter sur le document entier
                    if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "")
                    {
                        throw new CryptographicException();
                    }


                    #region test signature certificat
                    //on test d'abord avec les différents certificats
                    if (PublicCertificates != null)
                    {
                        // Each certificate's key is tried in turn. The first one that verifies
                        // becomes the signer. A certificate whose check throws is skipped.
                        foreach (X509Certificate2 tmpCert in PublicCertificates)
                        {
                            try
                            {
                                Authentified2 = signedXml.CheckSignature(tmpCert.PublicKey.Key);
                                if (Authentified2)
                                {
                                    certSigning = tmpCert;
                                    ThreadLog.Debug("L'archive a été signée avec le certificat de «{0}»", certSigning.GetNameInfo(X509NameType.SimpleName, false));
                                    break;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    #endregion
                    #region test signature clef
                    //si la vérification par le certificat n'a pas abouti, on teste avec les differentes clefs
                    if (PublicKeys != null && !Authentified2)
                    {
                        // Keys are tried only when no certificate matched. A match on a key sets
                        // IsAuthentified but leaves Signataire null.
                        foreach (RSACryptoServiceProvider tmpKey in PublicKeys)
                        {
                            try
                            {
                                Authentified2 = signedXml.CheckSignature(tmpKey);
                                if (Authentified2)
                                {
                                    break;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    #endregion
                }




            }
            catch
            {
            }
            finally
            {
                //on se remet au début
                St.Seek(StreamStach, SeekOrigin.Begin);
            }


            //on importe

            XmlSerializer xmlS = new XmlSerializer(typeof(DistributionFile<DataSet>));
            // Deserialisation happens whatever the signature result, and its errors propagate.
            // Callers must check IsAuthentified or Signataire before trusting Data.
            DistributionFile<DataSet> myDistribution = (DistributionFile<DataSet>)xmlS.Deserialize(St);

            //on précise s'il a été authentifié
            myDistribution._AuthenticateCert = certSigning;
            // These fields are assigned after deserialisation because XmlSerializer ignores them.
            myDistribution._Authentified = Authentified2;

            return myDistribution;
        }

        public static DistributionFile<DataSet> CreateFrom(string Filename)
        {
            DistributionFile<DataSet> tmpdistrib = null;
            StreamReader STreader = null;

            try
            {
                STreader = new StreamReader(Filename);
                tmpdistrib = CreateFrom(STreader);
            }
            finally
            {
                if (STreader != null)
                    STreader.Close();
            }
            return tmpdistrib;
        }
        public static DistributionFile<DataSet> CreateFrom(StreamReader Stream)
        {
            // No keys are passed, so the params array is empty and only the VEGA public key is
            // tried. The reader's BaseStream is read directly, and the reader itself is bypassed.
            return ImportFromXml(Stream.BaseStream);
        }
        #endregion

        /// <summary>
        /// The writer is closed before signing because Sign reloads and rewrites the file by name.
        /// Nulling it stops finally from closing it a second time. Without a VEGA private key, the
        /// file is saved unsigned.
        /// </summary>
        public void Save(string Filename)
        /// Sauvegarde le fichier de distribution vers un fichier nommé et le signe s'il existe une clef privée correspondante à la clef publique de VEGA valide
        {
            StreamWriter STwriter = null;
            try
            {
                STwriter = new StreamWriter(Filename);
                ExportToXml(STwriter.BaseStream);
                STwriter.Close();
                STwriter = null;

                if (IOLicence.VEGAPrivateKey != null)
                {
                    DistributionSignature.Sign(Filename);
                }
            }
            finally
            {
                if (STwriter != null)
                {
                    STwriter.Close();
                }
            }
        }
    } 

    /// <summary>
    /// Carries a translated message, with or without the exception that caused it.
    /// </summary>
    public class SignatureException : Exception
    {
        public SignatureException() 
            : base(LoadPack.Translate("L'archive n'est pas reconnue comme étant une archive originale provenant de votre distributeur !"))
        { 
        }
        public SignatureException(Exception InnerException)
            : base(LoadPack.Translate("L'archive n'est pas reconnue comme étant une archive originale provenant de votre distributeur !"),InnerException)
        { 
        }
    }

}
