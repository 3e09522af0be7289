namespace utilitaires
{
    public partial class ThemeRoutines
    {
        /// <summary>
        /// Le mode d'ouverture d'une liste
        /// </summary>
        public enum SPNP
        {
            Lecture
        }
    }
}
