namespace RepCommon.Constantes
{
    /// <summary>
    /// Priorité d'une opération dans la file du réplicateur (la plus forte d'abord)
    /// </summary>
    public enum RepPriorities
    {
        Background = 0,
        Low = 10,
        Synchro = 20,
        Standard = 30,
        Normal = 40,
        TreatmentUpdate = 50,
        REQUETE_UTILISATEUR = 60,
        PRIORITY_HIGH = 70
    }

    /// <summary>
    /// Nature d'un travail envoyé au réplicateur
    /// </summary>
    public enum JobTypes
    {
        PlusRapide,
        Job,
        Traitement,
        SendFile
    }
}
