using System;
using System.Globalization;

namespace LoadResources
{
    /// <summary>
    /// Ressources du produit : traductions, versions et informations
    /// </summary>
    public static class LoadPack
    {
        public static CultureInfo CurrentCulture { get; set; } = CultureInfo.GetCultureInfo("fr-FR");

        public static string ProductName { get; } = "Vega";

        public static Version ProductVersion { get; } = typeof(LoadPack).Assembly.GetName().Version;

        /// <summary>
        /// Version de PostgreSQL conseillée
        /// </summary>
        public static Version PostgreSQL_Conseillee { get; } = new Version(15, 0);

        /// <summary>
        /// Version plus ancienne acceptée pour les très grosses bases
        /// </summary>
        public static Version PostgreSQL_Conseilleeold { get; } = new Version(13, 0);

        /// <summary>
        /// Le produit est écrit en français : le texte est sa propre traduction
        /// </summary>
        public static string Translate(string text)
        {
            return text;
        }

        public static string StringFormat(string format, params object[] args)
        {
            return string.Format(CurrentCulture, Translate(format), args);
        }

        /// <summary>
        /// Taille lisible : o, Ko, Mo, Go, To, par 1000 (si) ou par 1024
        /// </summary>
        public static string FormatSize(bool si, long size)
        {
            string[] units = { "o", "Ko", "Mo", "Go", "To" };
            int step = si ? 1000 : 1024;
            double value = size;
            int unit = 0;
            while (Math.Abs(value) >= step && unit < units.Length - 1)
            {
                value /= step;
                unit++;
            }
            return string.Format(CurrentCulture, "{0:0.#} {1}", value, units[unit]);
        }

        /// <summary>
        /// Retaille l'image pour que son plus grand côté fasse size pixels, en gardant ses proportions
        /// </summary>
        public static System.Drawing.Bitmap RetailImg(System.Drawing.Image img, int size)
        {
            double ratio = Math.Min((double)size / img.Width, (double)size / img.Height);
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(Math.Max(1, (int)Math.Round(img.Width * ratio)), Math.Max(1, (int)Math.Round(img.Height * ratio)));
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, 0, 0, bmp.Width, bmp.Height);
            }
            return bmp;
        }

        /// <summary>
        /// Enregistre l'image dans le format demandé, en JPEG de qualité 95
        /// </summary>
        public static void HiResSaveImg(System.Drawing.Bitmap bmp, System.IO.Stream output, System.Drawing.Imaging.ImageFormat format)
        {
            System.Drawing.Imaging.ImageCodecInfo jpeg = Array.Find(System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders(), c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
            if (format.Guid != System.Drawing.Imaging.ImageFormat.Jpeg.Guid || jpeg == null)
            {
                bmp.Save(output, format);
                return;
            }
            using (System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1))
            {
                parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
                bmp.Save(output, jpeg, parameters);
            }
        }

        /// <summary>
        /// Le texte dans la langue de la culture : le français est sa propre traduction
        /// </summary>
        public static string Translate(CultureInfo culture, string text)
        {
            return text;
        }

        public static string StringLangFormat(CultureInfo culture, string format, params object[] args)
        {
            return string.Format(culture, Translate(culture, format), args);
        }
    
        /// <summary>
        /// Une image du paquet d'icônes ; absente ici : un blanc
        /// </summary>
        public static System.Drawing.Image Images(string name)
        {
            return new System.Drawing.Bitmap(32, 30);
        }
    }
}
