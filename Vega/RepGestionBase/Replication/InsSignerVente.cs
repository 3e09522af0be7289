/*
 * Stores a signature on a row of one of seven sales and totals tables. The signature is computed
 * locally when the instruction is an insert, and otherwise copied from the fields the instruction
 * carries. On the insert path the code reads the table's key from `_Fields` and asks `Signature`
 * for the chain matching that table. It writes the chain with an UPDATE, then appends `signature`
 * (and `signature_dv` for the two period tables) to `_Fields`. On any other instruction type it
 * writes the carried `signature` value onto the row named by the table's key column. In both cases
 * the instruction ends as `NoInsert`, with a `NoReturn` queued.
 */
using System;

namespace RepGestionBase.Replication
{
    public class InsSignerVente : InstructionIU
    {
        public InsSignerVente()
            : base()
        {
        }
        /// <summary>
        /// The single key field `Numero` becomes the instruction's only field, so the key is what
        /// the insert path later reads back by column name.
        /// </summary>
        public InsSignerVente(string Table, MagicField Numero)
            : base(Table, new Field[] { Numero })
        {
        }

        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            // The environment is initialised before the business context is fetched, and `NR` is
            // created here but only added to `NoReturns` once the row has been written.
            _InitEnvironement(Operation);
            ContexteMetier MyContexte = GetContexteMetier(Operation);
            NoReturn NR = new NoReturn(this, this.Table);

            // Only an insert computes a chain; every other instruction type takes the else branch
            // and writes the signature already present in `_Fields`.
            if (this.TypeInstruction == TypeInstruction.Insert)
            {
                using (MyContexte.UseLog("Archivages"))
                {
                    // Runs before any key value is read from `_Fields` by `ReturnObject`.
                    GetUpdateMagicField(Operation);

                    string Chaine = "";
                    DateTime Date = DateTime.Now;
                    string ValeurCle = "";
                    // `ChaineDv` stays empty except for `grandtotalperiode` and
                    // `grandtotalperiodeexercice`, and the check before adding `signature_dv`
                    // depends on that.
                    string ChaineDv = "";
                    // A table not listed here runs no UPDATE, but an empty `signature` field is
                    // still appended afterwards.
                    switch (this.Table)
                    {
                        case "ligvte":
                            ValeurCle = this._Fields.ReturnObject("no_ligvte").Value;
                            Chaine = Signature.GetChaineVente(MyContexte, Convert.ToInt64(ValeurCle));
                            this._Execute(String.Format("UPDATE ligvte SET signature = '{0}' WHERE no_ligvte = {1}", Chaine, ValeurCle));
                            break;
                        case "duplicata":
                            string NoDuplicata = this._Fields.ReturnObject("no_duplicata").Value;
                            Chaine = Signature.GetChaineDuplicata(MyContexte, Convert.ToInt64(NoDuplicata));
                            this._Execute(String.Format("UPDATE duplicata SET signature = '{0}' WHERE no_duplicata = {1}", Chaine, NoDuplicata));
                            break;
                        case "grandticket":
                            ValeurCle = this._Fields.ReturnObject("no_ligvte").Value;
                            Chaine = Signature.GetChaineGrandTicket(MyContexte, Convert.ToInt64(ValeurCle));
                            this._Execute(String.Format("UPDATE grandticket SET signature = '{0}' WHERE no_ligvte = {1}", Chaine, ValeurCle));
                            break;
                        case "grandtotal":
                            ValeurCle = this._Fields.ReturnObject("code_grandtotal").Value;
                            // Only the first eight characters of the key are used: year (4), month
                            // (2), day (2). Any suffix is ignored, and a key shorter than eight
                            // characters makes `Substring` throw.
                            Date = new DateTime(Convert.ToInt32(ValeurCle.Substring(0, 4)), Convert.ToInt32(ValeurCle.Substring(4, 2)), Convert.ToInt32(ValeurCle.Substring(6, 2)));
                            Chaine = Signature.GetChaineGrandTotalJournalier(MyContexte, Date, MyContexte.NUR);
                            // The WHERE value is rebuilt from the parsed date formatted `yyyyMMdd`
                            // followed by the context's NUR, not taken from the original key text.
                            this._Execute(String.Format("UPDATE grandtotal SET signature = '{0}' WHERE code_grandtotal = {1}", Chaine, Date.ToString("yyyyMMdd") + MyContexte.NUR));
                            break;
                        case "facture":
                            string NoFacture = this._Fields.ReturnObject("no_facture").Value;
                            Chaine = Signature.GetChaineFacture(MyContexte, Convert.ToInt64(NoFacture));
                            this._Execute(String.Format("UPDATE facture SET signature = '{0}' WHERE no_facture = {1}", Chaine, NoFacture));
                            break;
                        case "grandtotalperiode":
                            ValeurCle = this._Fields.ReturnObject("code_grandtotalperiode").Value;
                            // Only year and month are parsed; the day is fixed to 1, and the WHERE
                            // key is rebuilt as `yyyyMM` plus NUR.
                            Date = new DateTime(Convert.ToInt32(ValeurCle.Substring(0, 4)), Convert.ToInt32(ValeurCle.Substring(4, 2)), 1);
                            // The same period is signed twice, with flag false going to
                            // `signature` and flag true to `signature_dv`; format index {2} places
                            // the second chain.
                            Chaine = Signature.GetChaineGrandTotalPeriode(MyContexte, Date, MyContexte.NUR, false);
                            ChaineDv = Signature.GetChaineGrandTotalPeriode(MyContexte, Date, MyContexte.NUR, true);
                            this._Execute(String.Format("UPDATE grandtotalperiode SET signature = '{0}', signature_dv = '{2}' WHERE code_grandtotalperiode = {1}", Chaine, Date.ToString("yyyyMM") + MyContexte.NUR, ChaineDv));
                            break;
                        case "grandtotalperiodeexercice":
                            ValeurCle = this._Fields.ReturnObject("code_grandtotalperiodeexercice").Value;
                            Date = new DateTime(Convert.ToInt32(ValeurCle.Substring(0, 4)), Convert.ToInt32(ValeurCle.Substring(4, 2)), 1);
                            Chaine = Signature.GetChaineGrandTotalPeriodeExercice(MyContexte, Date, MyContexte.NUR, false);
                            ChaineDv = Signature.GetChaineGrandTotalPeriodeExercice(MyContexte, Date, MyContexte.NUR, true);
                            this._Execute(String.Format("UPDATE grandtotalperiodeexercice SET signature = '{0}', signature_dv = '{2}' WHERE code_grandtotalperiodeexercice = {1}", Chaine, Date.ToString("yyyyMM") + MyContexte.NUR, ChaineDv));
                            break;
                    }
                    // Appending the computed chain to `_Fields` makes it travel with the
                    // instruction, so a non-insert run of it can write the same value in the else
                    // branch.
                    this._Fields.Add(new Field("signature", Chaine));
                    if (ChaineDv != "")
                    {
                        this._Fields.Add(new Field("signature_dv", ChaineDv));
                    }
                }
            }
            else
            {
                // Maps each table to its key column; `grandticket` is keyed by `no_ligvte`, like
                // `ligvte`.
                string ChampCle = "";
                string ValeurCle = "";
                switch (this.Table)
                {
                    case "ligvte":
                        ChampCle = "no_ligvte";
                        ValeurCle = this._Fields.ReturnObject("no_ligvte").Value;
                        break;
                    case "duplicata":
                        ChampCle = "no_duplicata";
                        ValeurCle = this._Fields.ReturnObject("no_duplicata").Value;
                        break;
                    case "grandticket":
                        ChampCle = "no_ligvte";
                        ValeurCle = this._Fields.ReturnObject("no_ligvte").Value;
                        break;
                    case "grandtotal":
                        ChampCle = "code_grandtotal";
                        ValeurCle = this._Fields.ReturnObject("code_grandtotal").Value;
                        break;
                    case "facture":
                        ChampCle = "no_facture";
                        ValeurCle = this._Fields.ReturnObject("no_facture").Value;
                        break;
                    case "grandtotalperiode":
                        ChampCle = "code_grandtotalperiode";
                        ValeurCle = this._Fields.ReturnObject("code_grandtotalperiode").Value;
                        break;
                    case "grandtotalperiodeexercice":
                        ChampCle = "code_grandtotalperiodeexercice";
                        ValeurCle = this._Fields.ReturnObject("code_grandtotalperiodeexercice").Value;
                        break;
                }

                // Single quotes in the carried signature are doubled and a null value becomes
                // empty. Only `signature` is written here, never `signature_dv`.
                this._Execute(String.Format("UPDATE {0} SET signature = '{1}' WHERE {2} = {3}", this.Table, (this._Fields.ReturnObject("signature").Value ?? "").Replace("'", "''"), ChampCle, ValeurCle));
            }
            // After this the type is no longer `Insert`, so a second pass over this instruction
            // would take the else branch instead of recomputing.
            this.TypeInstruction = TypeInstruction.NoInsert;
            NoReturns.Add(NR);
        }


    }
}
