namespace TemplateObjet
{
    /// <summary>
    /// Les réglages d'affichage appliqués aux fenêtres et contrôles (UpdateIU)
    /// </summary>
    public partial class UserConfort
    {
    }
}
