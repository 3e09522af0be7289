using System;
using System.ComponentModel;
using System.Globalization;

namespace TemplateObjet.API
{
    /// <summary>
    /// Les libellés des valeurs d'énumérations : leur [Description], sinon leur nom
    /// </summary>
    public static class EnumDescription
    {
        public static string ReturnDescription(CultureInfo Culture, object Valeur)
        {
            DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(Valeur.GetType().GetField(Valeur.ToString()) ?? (System.Reflection.MemberInfo)Valeur.GetType(), typeof(DescriptionAttribute));
            return LoadResources.LoadPack.Translate(Culture, description?.Description ?? Valeur.ToString());
        }

        /// <summary>
        /// L'icône d'une valeur : l'icône du pack qui porte son nom
        /// </summary>
        public static string ReturnIcon(object Valeur)
        {
            return Valeur.ToString();
        }
    }
}
