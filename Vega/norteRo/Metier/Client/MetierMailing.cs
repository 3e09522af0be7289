/*
 * Deletes one mailing campaign by its number, with a single statement on the mailing table.
 */
using RepGestionBase;

namespace norteRo.Metier.Client
{
    /// <summary>
    /// Mailings
    /// </summary>
    public partial class MetierMailing
    {
        public static void MasseDelete(ContexteMetier ContexteMetier, long No_Mailing)
        {
            SQLFunctions.Execute(ContexteMetier, "DELETE FROM mailing WHERE no_mailing = " + No_Mailing);
        }
    }
}
