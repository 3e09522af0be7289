namespace EmbeddedHttpServer.Constants
{
    /// <summary>
    /// Liste des différents états d'un slot.
    /// </summary>
    public enum HttpVirtualSlotStates
    {
        /// <summary>
        /// Etat libre.
        /// </summary>
        free,
        /// <summary>
        /// Etat en attente de données réseau.
        /// </summary>
        waiting,
        /// <summary>
        /// Etat en cours de lecture des données arrivée.
        /// </summary>
        reading,
        /// <summary>
        /// Le slot traite une requête mais elle ce présente sous forme de file d'attente (PostData).
        /// </summary>
        queueing,
        /// <summary>
        /// Le slot traite une requête.
        /// </summary>
        executing,
        /// <summary>
        /// Le slot écrit des données.
        /// </summary>
        writing
    }
}
