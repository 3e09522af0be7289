using System;
using System.Collections.Generic;
using System.IO;
using RepGestionBase;

namespace VReport.Utilitaires
{
    /// <summary>
    /// Les photos d'un rapport, copiées de la table photo dans un répertoire temporaire
    /// </summary>
    public class TmpPhotosFile : IDisposable
    {
        private readonly string _Repertoire = Path.Combine(Path.GetTempPath(), "vega-photos-" + Guid.NewGuid().ToString("N"));

        public PhotoSize Size { get; }

        /// <summary>
        /// Le fichier de la photo de chaque séquence de photos
        /// </summary>
        public Dictionary<string, string> Fichiers { get; } = new Dictionary<string, string>();

        public TmpPhotosFile(PhotoSize Size)
        {
            this.Size = Size;
        }

        public void CachePhoto(ContexteMetier ctx, string No_SequencePhoto, string No_Photo)
        {
            object data = ctx.SQLReader("SELECT data FROM photo WHERE no_photo = " + Convert.ToInt64(No_Photo));
            if (!(data is byte[] octets))
                return;
            Directory.CreateDirectory(_Repertoire);
            string fichier = Path.Combine(_Repertoire, No_Photo + ".jpg");
            File.WriteAllBytes(fichier, octets);
            Fichiers[No_SequencePhoto] = fichier;
        }

        public void Dispose()
        {
            if (Directory.Exists(_Repertoire))
                Directory.Delete(_Repertoire, true);
        }
    }
}
