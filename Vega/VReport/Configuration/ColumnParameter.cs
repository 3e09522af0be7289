using VReport.Constantes;
using VReport.Utilitaires;

namespace VReport.Configuration
{
    /// <summary>
    /// Un élément visible d'un rapport, avec son nom
    /// </summary>
    public class VisualElementParameter : ElementParameter
    {
        public LocalizableString Name = new LocalizableString();

        public VisualElementParameter()
        {
        }

        public VisualElementParameter(ElementFieldType Type) : base(Type)
        {
        }
    }

    /// <summary>
    /// Une colonne de rapport
    /// </summary>
    public class ColumnParameter : VisualElementParameter
    {
        public ColumnParameter()
        {
        }

        public ColumnParameter(ElementFieldType Type) : base(Type)
        {
        }
    }
}
