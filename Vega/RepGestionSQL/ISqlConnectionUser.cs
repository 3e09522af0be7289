using System.Data;

namespace RepGestionSQL {
	/// <summary>
	/// Interface d'un objet qui intéragit avec une connection SQL.
	/// </summary>
	public interface ISqlConnectionUser {
		/// <summary>
		/// GET: <br />
		/// Renvoi une connexion pour intéragir avec la base de données.
		/// </summary>	
		IDbConnection SQLConnection { get; }
	}
}
