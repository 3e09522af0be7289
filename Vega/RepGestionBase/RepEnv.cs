using Npgsql;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using TemplateObjet;
using RepGestionSQL;
using RepClient;
using RepCommon;
using ICSharpCode.SharpZipLib.GZip;

namespace RepGestionBase
{
    public class RepEnv {
        public string NoReplicateur = "";
        public string Domain;
        public int SecuredPort;
    }
}
