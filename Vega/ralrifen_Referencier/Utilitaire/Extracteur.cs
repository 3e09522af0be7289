/*
 * Extracts every .zip and .gz archive lying directly in the folder into that same folder, then
 * deletes the archive; files with any other extension are skipped.
 */
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;

namespace ralrifen_Referencier.Utilitaire
{
    public static class Extracteur
    {
        /// <summary>
        /// Décompresse dans le dossier les archives (.zip, .gz) parmi ses fichiers, puis les retire
        /// </summary>
        public static void DecompressionLocal(string Dossier, Dictionary<string, string> Fichiers, object Options)
        {
            foreach (string fichier in Directory.GetFiles(Dossier))
            {
                // Lowercased so that names like DATA.GZ still match; a .gz file named a.csv.gz is
                // written out as a.csv.
                string extension = Path.GetExtension(fichier).ToLowerInvariant();
                if (extension == ".zip")
                    new FastZip().ExtractZip(fichier, Dossier, null);
                else if (extension == ".gz")
                    using (Stream source = new GZipInputStream(File.OpenRead(fichier)))
                    using (Stream cible = File.Create(Path.Combine(Dossier, Path.GetFileNameWithoutExtension(fichier))))
                        source.CopyTo(cible);
                else
                    continue;
                // Reached only after a successful extraction; an exception stops the loop and
                // keeps that archive on disk.
                File.Delete(fichier);
            }
        }
    }
}
