/*
 * Declares an empty class whose behaviour all comes from SerializableXml<ParametreDefectueux>.
 */
using TemplateObjet;

namespace norteRo.Utilitaire
{
	public class ParametreDefectueux : SerializableXml<ParametreDefectueux>
	{


	}
}
