/*
 * Each method signs one row of a cash-register table by hashing that row together with the
 * signature of the row just before it in the same table. The seven public methods only choose the
 * table, the key column and, for period totals, which signature column carries the chain; they all
 * call Chaine.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using RepCommon;

namespace RepGestionBase
{
    /// <summary>
    /// Chaînage NF525 : la signature d'un enregistrement est l'empreinte SHA-256 de ses données (la ligne en JSON,
    /// sans ses signatures) et de la signature de l'enregistrement précédent de sa table. Une ligne modifiée ou
    /// supprimée rompt la chaîne.
    /// </summary>
    public static class Signature
    {
        private static string Chaine(ContexteMetier Contexte, string Table, string Cle, object Valeur, string Colonne = "signature")
        {
            string valeur = StringSQL.AddSlash(Convert.ToString(Valeur));
            // The row is serialized by PostgreSQL's to_jsonb, with both signature columns removed
            // so that a signature is never part of its own hash.
            string donnees = Convert.ToString(Contexte.SQLReader(string.Format("SELECT (to_jsonb(t) - 'signature' - 'signature_dv')::text FROM {0} AS t WHERE {1} = '{2}'", Table, Cle, valeur)));
            // The previous row is the one with the largest key below this one whose signature in
            // the chosen column is filled; rows not yet signed are skipped.
            string precedente = Convert.ToString(Contexte.SQLReader(string.Format("SELECT {3} FROM {0} WHERE {1} < '{2}' AND {3} IS NOT NULL ORDER BY {1} DESC LIMIT 1", Table, Cle, valeur, Colonne)));
            // The hashed text is "previous|data" in UTF-8, and the result is the 32-byte digest in
            // Base64, so it is always 44 characters long.
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(precedente + "|" + donnees)));
        }

        public static string GetChaineVente(ContexteMetier Contexte, long No_LigVte)
        {
            return Chaine(Contexte, "ligvte", "no_ligvte", No_LigVte);
        }

        public static string GetChaineDuplicata(ContexteMetier Contexte, long No_Duplicata)
        {
            return Chaine(Contexte, "duplicata", "no_duplicata", No_Duplicata);
        }

        public static string GetChaineGrandTicket(ContexteMetier Contexte, long No_LigVte)
        {
            return Chaine(Contexte, "grandticket", "no_ligvte", No_LigVte);
        }

        public static string GetChaineFacture(ContexteMetier Contexte, long No_Facture)
        {
            return Chaine(Contexte, "facture", "no_facture", No_Facture);
        }

        public static string GetChaineGrandTotalJournalier(ContexteMetier Contexte, DateTime Date, int NUR)
        {
            // The key is the date as yyyyMMdd followed by NUR: with NUR 3, the key is the eight
            // date digits then "3".
            return Chaine(Contexte, "grandtotal", "code_grandtotal", Date.ToString("yyyyMMdd") + NUR);
        }

        public static string GetChaineGrandTotalPeriode(ContexteMetier Contexte, DateTime Date, int NUR, bool DV)
        {
            // With DV set, the chain is read from signature_dv instead of signature; the hashed
            // data still leaves out both columns.
            return Chaine(Contexte, "grandtotalperiode", "code_grandtotalperiode", Date.ToString("yyyyMM") + NUR, DV ? "signature_dv" : "signature");
        }

        public static string GetChaineGrandTotalPeriodeExercice(ContexteMetier Contexte, DateTime Date, int NUR, bool DV)
        {
            return Chaine(Contexte, "grandtotalperiodeexercice", "code_grandtotalperiodeexercice", Date.ToString("yyyyMM") + NUR, DV ? "signature_dv" : "signature");
        }
    }
}
