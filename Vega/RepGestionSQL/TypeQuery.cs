namespace RepGestionSQL {
	/// <summary>
	/// Représente le type de requêtes attendu
	/// </summary>
	public enum TypeQuery {
		/// <summary>
		/// Requêtes qui retourne plusieurs colonnes / lignes
		/// </summary>
		Query,
		/// <summary>
		/// Requêtes qui retourne un entier
		/// </summary>
		Scalar,
		/// <summary>
		/// Requêtes qui ne retourne rien
		/// </summary>
		NonQuery,
	}
}
