namespace RepClient.Api
{
    /// <summary>
    /// Les clients des API web joignables par le lien au réplicateur
    /// </summary>
    public class ApiClientsManager
    {
    }
}
