using System.IO;

namespace TemplateObjet.IOPlus
{
    public static class IOPlus
    {
        /// <summary>
        /// Supprime le dossier et tout son contenu
        /// </summary>
        public static void DeleteDossier(string Path)
        {
            if (Directory.Exists(Path))
                Directory.Delete(Path, true);
        }
    }
}
