/*
 * Links a sale line to a customer order through `ligvtecdecli`, then moves the line's unreserved
 * quantities onto that order. After the base link write, it reads the sale details still needing
 * reservation (`qt_vte - qteres`, non-zero). It then walks the order's detail rows, matching on
 * critmod and libtaille and allocating quantity between each pair. The allocations become paired
 * UPDATEs of `detvte.qteres` and `si_detcdecli.qte_exp`, and each must touch at least one row. The
 * order's state is then set to 40 when nothing remains to ship, or 30 otherwise, and the result is
 * logged. Database errors are rethrown as `UEG_Exception` carrying the SQL that failed.
 */
using logger;
using RepCommon;
using System;
using System.Collections.Generic;
using System.Data;

namespace RepGestionBase.Replication
{
    public class InstMajCdeCliMagic : InstInsertLienMagic
    {
        public InstMajCdeCliMagic() : base() { }
        /// <summary>
        /// Both constructors target `ligvtecdecli`; the second keeps the sale line number as a
        /// `MagicField`, so it can still be resolved at write time.
        /// </summary>
        public InstMajCdeCliMagic(string No_Interne, string No_LigVte) : base("ligvtecdecli", new Field[] { new Field("no_si_entcdecli", No_Interne), new Field("no_ligvte", No_LigVte) }, false) { }
        public InstMajCdeCliMagic(string No_Interne, MagicField NumeroLigVte) : base("ligvtecdecli", new Field[] { new Field("no_si_entcdecli", No_Interne), NumeroLigVte }, false) { }

        #region classe
        class _detvte
        {
            public int Qte;
            public string No_Detvte = "";
            public string No_CritMod = "";
            public string No_LibTaille = "";
        }
        #endregion

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            // The link is written first, and `no_ligvte` is read only after `_ChangeNumeroKey` has
            // run.
            base._WriteSql(Operation, Version, NoReturns);
            this._ChangeNumeroKey();
            var MyContexte = GetContexteMetier(Operation);
            string NoLigVte = this.Fields.ValeurChamp("no_ligvte");
            string NoInterne = this.Fields.ValeurChamp("no_si_entcdecli");
            var final = new List<_detvte>();
            //récupération des quantités à réserver
            string sql = String.Format("SELECT d.qt_vte - d.qteres, d.no_detvte, d.no_critmod, a.no_libtaille" +
                " FROM detvte AS d LEFT JOIN article AS a ON(d.no_article = a.no_article)" +
                " WHERE d.no_article IS NOT null AND d.no_ligvte = '{0}' AND ABS(d.qt_vte - d.qteres) > 0", NoLigVte);
            using IDbCommand Command = _Operation._SqlConnection.CreateCommand();
            Command.CommandText = sql;
            // Each row gives the signed quantity left to reserve for one sale detail; negative
            // values are kept.
            IDataReader Reader = new DataVega(Command.ExecuteReader());
            try
            {
                while (Reader.Read())
                {
                    // Dégager le nombre d'articles à lier à la commande
                    final.Add(new _detvte { Qte = Reader.GetInt32(0), No_Detvte = Reader.GetString(1), No_CritMod = Reader.GetString(2), No_LibTaille = Reader.GetString(3) });
                }
            }
            catch (Exception Error)
            {
                throw new UEG_Exception(Error, 16777284, new object[] { sql });
            }
            finally
            {
                Reader.Close();
            }
            // A sale line with nothing left to reserve skips the order query and leaves the order
            // state unchanged.
            if (final.Count > 0)
            {
                sql = String.Format("SELECT d.qte_cde-d.qte_exp-d.qte_annul, d.no_si_detcdecli, l.no_critmod, a.no_libtaille, qte_exp " +
                    " FROM si_detcdecli AS d LEFT JOIN si_ligcdecli AS l ON(d.no_si_ligcdecli = l.no_si_ligcdecli) LEFT JOIN article AS a ON(d.no_article = a.no_article)" +
                    " LEFT JOIN si_entcdecli AS e ON(l.no_si_entcdecli = e.no_si_entcdecli)" +
                    " WHERE l.no_si_entcdecli = '{0}'", NoInterne);

                var listSql = new List<string>();
                Command.CommandText = sql;
                Reader = new DataVega(Command.ExecuteReader());
                try
                {
                    while (Reader.Read())
                    {
                        // `quantite` is what the order row still expects (`qte_cde - qte_exp -
                        // qte_annul`); it is reduced as the matching sale details consume it.
                        int quantite = Reader.GetInt32(0);
                        int exporte = Reader.GetInt32(4);
                        string No_CritMod = Reader.GetString(2);
                        string No_LibTaille = Reader.GetString(3);

                        // One order row can feed several sale details, and `det.Qte` carries what
                        // is still unallocated on to later order rows.
                        foreach (_detvte det in final)
                        {
                            if (det.No_CritMod == No_CritMod && det.No_LibTaille == No_LibTaille)
                            {
                                int qteMaj=0;
                                // A positive need takes the smaller of the two amounts; e.g.
                                // quantite 5 and det.Qte 3 give qteMaj 3, leaving det.Qte 0 and
                                // quantite 2.
                                if (det.Qte > 0)
                                {
                                    qteMaj = quantite;
                                    if (qteMaj > det.Qte)
                                        qteMaj = det.Qte;
                                }
                                else
                                {
                                    // A negative need is applied only if the order row has
                                    // exported at least that much; e.g. det.Qte -2 with exporte 5
                                    // gives qteMaj -2, while exporte 1 skips the pair.
                                    if (det.Qte < 0 && exporte >= -det.Qte) // Les exports ne seront pas corrigés
                                        qteMaj = det.Qte;
                                    else
                                        continue;
                                }

                                // Both updates apply the same `qteMaj`, so the reserved quantity
                                // on the sale side and the exported quantity on the order side
                                // move together.
                                listSql.Add(String.Format("UPDATE detvte SET qteres = qteres + ({0}) WHERE no_detvte = '{1}'", qteMaj, det.No_Detvte));
                                listSql.Add(String.Format("UPDATE si_detcdecli SET qte_exp = qte_exp + ({0}) WHERE no_si_detcdecli = '{1}'", qteMaj, Reader.GetString(1)));

                                det.Qte -= qteMaj;
                                quantite -= qteMaj;
                                exporte += qteMaj;
                            }
                        }
                    }
                }
                catch (Exception Error)
                {
                    throw new UEG_Exception(Error, 16777284, new object[] { sql });
                }
                finally
                {
                    Reader.Close();
                }
                if (listSql.Count > 0)
                {
                    foreach (string s in listSql)
                    {
                        Command.CommandText = s;
                        // Zero affected rows on any queued statement aborts with `UEG_Exception`
                        // carrying that statement.
                        if (Command.ExecuteNonQuery() < 1)
                            throw new UEG_Exception(16777285, new object[] { s });
                    }
                    // Only order rows with a positive remainder are summed, and COALESCE turns an
                    // empty set into 0.
                    sql = String.Format("SELECT COALESCE(SUM(d.qte_cde-d.qte_exp-d.qte_annul), 0) FROM si_detcdecli AS d LEFT JOIN si_ligcdecli AS l ON(d.no_si_ligcdecli = l.no_si_ligcdecli) WHERE l.no_si_entcdecli = '{0}' AND d.qte_cde-d.qte_exp-d.qte_annul > 0 ", NoInterne);
                    Command.CommandText = sql;
                    try
                    {
                        string Log = "";
                        string sqlCde = "UPDATE si_entcdecli SET etat = {1} WHERE no_si_entcdecli = '{0}'";
                        // State 40 with a full-validation log when nothing remains on the order,
                        // state 30 with a partial one otherwise.
                        if (Convert.ToInt64(Command.ExecuteScalar()) <= 0) // Vérification si la commande est toujours en cours
                        {
                            sqlCde = String.Format(sqlCde, NoInterne, 40);
                            Log = String.Format("Validation complète de la réservation {0}", ProcedureFormatage.PCode(_Operation._Environment.UserParams, null, NoInterne));
                        }
                        else
                        {
                            sqlCde = String.Format(sqlCde, NoInterne, 30);
                            Log = String.Format("Validation partiel de la réservation {0}", ProcedureFormatage.PCode(_Operation._Environment.UserParams, null, NoInterne));
                        }
                        Command.CommandText = sqlCde;
                        if (Command.ExecuteNonQuery() < 1)
                            throw new UEG_Exception(16777285, new object[] { sqlCde });

                        MyContexte.Logs.Info(Log);
                    }
                    catch (Exception Error)
                    {
                        throw new UEG_Exception(Error, 16777284, new object[] { sql });
                    }
                }
            }
            // The instruction is marked `NoInsert` once the reservation pass has finished.
            this.TypeInstruction = TypeInstruction.NoInsert;
        }
    }
}
