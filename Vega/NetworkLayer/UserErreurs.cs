namespace NetworkLayer.Erreurs
{
    /// <summary>
    /// Codes des erreurs d'utilisation
    /// </summary>
    public enum UserErreurs : uint
    {
        L_FORMAT = 0x02000101,
        L_SERVEUR = 0x02000102
    }
}
