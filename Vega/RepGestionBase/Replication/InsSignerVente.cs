using logger;
using NetworkLayer;
using RepCommon;
using RepGestionSQL;
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepGestionBase.Replication
{
    public class InsSignerVente : InstructionIU
    {
        public InsSignerVente()
            : base()
        {
        }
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
            _InitEnvironement(Operation);
            ContexteMetier MyContexte = GetContexteMetier(Operation);
            NoReturn NR = new NoReturn(this, this.Table);

            if (this.TypeInstruction == TypeInstruction.Insert)
            {
                using (MyContexte.UseLog("Archivages"))
                {
                    GetUpdateMagicField(Operation);

                    string Chaine = "";
                    DateTime Date = DateTime.Now;
                    string narg = "";
                    string narg1 = "";
                    switch (this.Table)
                    {
                        case "ligvte":
                            narg = this._Fields.ReturnObject("no_ligvte").Value;
                            Chaine = Signature.GetChaineVente(MyContexte, Convert.ToInt64(narg));
                            this._Execute(String.Format("UPDATE ligvte SET signature = '{0}' WHERE no_ligvte = {1}", Chaine, narg));
                            break;
                        case "duplicata":
                            string gar = this._Fields.ReturnObject("no_duplicata").Value;
                            Chaine = Signature.GetChaineDuplicata(MyContexte, Convert.ToInt64(gar));
                            this._Execute(String.Format("UPDATE duplicata SET signature = '{0}' WHERE no_duplicata = {1}", Chaine, gar));
                            break;
                        case "grandticket":
                            narg = this._Fields.ReturnObject("no_ligvte").Value;
                            Chaine = Signature.GetChaineGrandTicket(MyContexte, Convert.ToInt64(narg));
                            this._Execute(String.Format("UPDATE grandticket SET signature = '{0}' WHERE no_ligvte = {1}", Chaine, narg));
                            break;
                        case "grandtotal":
                            narg = this._Fields.ReturnObject("code_grandtotal").Value;
                            Date = new DateTime(Convert.ToInt32(narg.Substring(0, 4)), Convert.ToInt32(narg.Substring(4, 2)), Convert.ToInt32(narg.Substring(6, 2)));
                            Chaine = Signature.GetChaineGrandTotalJournalier(MyContexte, Date, MyContexte.NUR);
                            this._Execute(String.Format("UPDATE grandtotal SET signature = '{0}' WHERE code_grandtotal = {1}", Chaine, Date.ToString("yyyyMMdd") + MyContexte.NUR));
                            break;
                        case "facture":
                            string gas = this._Fields.ReturnObject("no_facture").Value;
                            Chaine = Signature.GetChaineFacture(MyContexte, Convert.ToInt64(gas));
                            this._Execute(String.Format("UPDATE facture SET signature = '{0}' WHERE no_facture = {1}", Chaine, gas));
                            break;
                        case "grandtotalperiode":
                            narg = this._Fields.ReturnObject("code_grandtotalperiode").Value;
                            Date = new DateTime(Convert.ToInt32(narg.Substring(0, 4)), Convert.ToInt32(narg.Substring(4, 2)), 1);
                            Chaine = Signature.GetChaineGrandTotalPeriode(MyContexte, Date, MyContexte.NUR, false);
                            narg1 = Signature.GetChaineGrandTotalPeriode(MyContexte, Date, MyContexte.NUR, true);
                            this._Execute(String.Format("UPDATE grandtotalperiode SET signature = '{0}', signature_dv = '{2}' WHERE code_grandtotalperiode = {1}", Chaine, Date.ToString("yyyyMM") + MyContexte.NUR, narg1));
                            break;
                        case "grandtotalperiodeexercice":
                            narg = this._Fields.ReturnObject("code_grandtotalperiodeexercice").Value;
                            Date = new DateTime(Convert.ToInt32(narg.Substring(0, 4)), Convert.ToInt32(narg.Substring(4, 2)), 1);
                            Chaine = Signature.GetChaineGrandTotalPeriodeExercice(MyContexte, Date, MyContexte.NUR, false);
                            narg1 = Signature.GetChaineGrandTotalPeriodeExercice(MyContexte, Date, MyContexte.NUR, true);
                            this._Execute(String.Format("UPDATE grandtotalperiodeexercice SET signature = '{0}', signature_dv = '{2}' WHERE code_grandtotalperiodeexercice = {1}", Chaine, Date.ToString("yyyyMM") + MyContexte.NUR, narg1));
                            break;
                    }
                    this._Fields.Add(new Field("signature", Chaine));
                    if (narg1 != "")
                    {
                        this._Fields.Add(new Field("signature_dv", narg1));
                    }
                }
            }
            else
            {
                string narg = "";
                string narg1 = "";
                switch (this.Table)
                {
                    case "ligvte":
                        narg = "no_ligvte";
                        narg1 = this._Fields.ReturnObject("no_ligvte").Value;
                        break;
                    case "duplicata":
                        narg = "no_duplicata";
                        narg1 = this._Fields.ReturnObject("no_duplicata").Value;
                        break;
                    case "grandticket":
                        narg = "no_ligvte";
                        narg1 = this._Fields.ReturnObject("no_ligvte").Value;
                        break;
                    case "grandtotal":
                        narg = "code_grandtotal";
                        narg1 = this._Fields.ReturnObject("code_grandtotal").Value;
                        break;
                    case "facture":
                        narg = "no_facture";
                        narg1 = this._Fields.ReturnObject("no_facture").Value;
                        break;
                    case "grandtotalperiode":
                        narg = "code_grandtotalperiode";
                        narg1 = this._Fields.ReturnObject("code_grandtotalperiode").Value;
                        break;
                    case "grandtotalperiodeexercice":
                        narg = "code_grandtotalperiodeexercice";
                        narg1 = this._Fields.ReturnObject("code_grandtotalperiodeexercice").Value;
                        break;
                }

                this._Execute(String.Format("UPDATE {0} SET signature = '{1}' WHERE {2} = {3}", this.Table, (this._Fields.ReturnObject("signature").Value ?? "").Replace("'", "''"), narg, narg1));
            }
            this.TypeInstruction = TypeInstruction.NoInsert;
            NoReturns.Add(NR);
        }


    }
}
