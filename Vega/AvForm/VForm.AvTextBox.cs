namespace AvForm
{
    public partial class VForm
    {
        /// <summary>
        /// Affiche la fenêtre possédée par son Owner
        /// </summary>
        public void ShowOwned()
        {
            ShowOwned(Owner);
        }
    }
}
