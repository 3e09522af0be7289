namespace PlugIns.Addons.PluginComportement
{
    /// <summary>
    /// L'environnement donné à un traitement de module : son contexte, et sa réponse
    /// ("Attendre" : il a pris la main et signalera lui-même la fin)
    /// </summary>
    public partial class PluginComportementEnvironment
    {
        public object Context { get; set; }
        public string NoReturns { get; set; }
    }
}
