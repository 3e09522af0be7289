/*
 * Deletes an inventory together with the scanner files attached to it.
 */
using RepGestionBase;

namespace norteRo.Utilitaire.Inventaires
{
    /// <summary>
    /// Inventaires : invent et ses fichiers de douchette (entinvbar, invcode)
    /// </summary>
    public class MetierInventaire
    {
        public static void MasseDelete(ContexteMetier ContexteMetier, long No_Invent)
        {
            // Runs child to parent: invcode rows of the inventory's entinvbar headers first, then
            // those headers, then the invent row, so no row is left pointing at a deleted parent.
            SQLFunctions.Execute(ContexteMetier,
                "DELETE FROM invcode WHERE no_entinvbar IN (SELECT no_entinvbar FROM entinvbar WHERE no_invent = " + No_Invent + ")",
                "DELETE FROM entinvbar WHERE no_invent = " + No_Invent,
                "DELETE FROM invent WHERE no_invent = " + No_Invent);
        }
    }
}
