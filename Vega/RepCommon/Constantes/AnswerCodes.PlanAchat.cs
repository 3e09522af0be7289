namespace RepCommon.Constantes
{
    /// <summary>
    /// Le retour normal du réplicateur (250), sous les noms qu'emploient les parties
    /// </summary>
    public static partial class AnswerCodes
    {
        public const int Ok = RepClient.RepMessage.NORMAL_RETURN;
    }

    public static partial class RepCodeAnswer
    {
        public const int ExecuteOk = RepClient.RepMessage.NORMAL_RETURN;
    }

    public static partial class RepErrors
    {
        public const int REPERR_OK = RepClient.RepMessage.NORMAL_RETURN;
    }
}
