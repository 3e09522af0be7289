using RepCommon;
using static RepCommon.StringSQL;

using TemplateObjet;

namespace RepGestionSQL {
	/// <summary>
	/// Définit un <see cref="ISqlConnectionsPoolPrimaire" /> qui est aussi capable de faire du SQL et d'indiquer en quoi il consiste.
	/// </summary>
	public interface ISqlConnectionsPool : ISqlConnectionsPoolPrimaire {
		/// <summary>
		/// Récupère la structure de la base de données à laquelle on est connecté.
		/// </summary>
		InfoTables BaseSchema { get; }
		/// <summary>
		/// Indique le type de la base de données à laquelle on est connecté.
		/// </summary>
		BaseType TypeBase { get; }
	}
}
