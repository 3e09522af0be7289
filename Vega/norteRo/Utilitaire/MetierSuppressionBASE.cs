/*
 * Purges quarantined records older than a month from a fixed series of tables, running only when
 * ContexteMetier.IsTLR and no operation with flag 2 remains. Delete walks the tables in order,
 * each inside its own try, so a failing table is logged as a warning and the next is still
 * processed. SupTableUnParUn finds the ids and either sends a single-row delete to the replicator
 * or hands each id to a table-specific MasseDelete callback.
 */
using norteRo.Metier.Mouvement;
using norteRo.Utilitaire.Inventaires;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Collections.Generic;

namespace norteRo.Utilitaire
{

	public class MetierSuppressionBASE
	{

		/// <summary>
		/// Callback that deletes the record with the given id, used instead of a single-row delete
		/// for tables handled by a MasseDelete method.
		/// </summary>
		delegate void SupMultiligne(long no);

		public static void Delete(ContexteMetier ContexteMetier)
		{
            if (!ContexteMetier.IsTLR) {
                //pas de suppression des données        
                return;
            }
            using (ContexteMetier.UseLog("SUP-BASE", true, true))
            {
                // The query yields one boolean, true when at least one operations row has flag 2;
                // the purge then waits for a later run, as the log message says.
                bool diffarestaiter = (bool)ContexteMetier.SQLReader("SELECT Count(*) <> 0 FROM operations WHERE flag = 2");
                if (diffarestaiter)
                {
                    //on ne peut pas supprimer car il y a des données à ne pas supprimer
                    ContexteMetier.Logs.Info("Toutes les opérations en différées ne sont pas traitées. La suppression des données inutiles en automatique est reporté de 24 h ou au prochain redémarrage");
                    return;
                }

                MetierSuppressionBASE metier = new MetierSuppressionBASE();

                /* Entete technique */
                try { metier.SupTableUnParUn(ContexteMetier, "entech", "t_lastmodif"); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Entete de mouvement de stock */
                try { metier.SupTableUnParUn(ContexteMetier, "entmvt", "t_lastmodif"); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Entete de commande */
                try { metier.SupTableUnParUn(ContexteMetier, "entcde", "t_lastmodif"); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Factures */
                try { metier.SupTableUnParUn(ContexteMetier, "facture", "t_lastmodif"); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Détails des mouvements étiquettes */
                try { metier.SupTableUnParUn(ContexteMetier, "mvtent", "t_lastmodif", new SupMultiligne(no => { MetierMvt.MasseDelete(ContexteMetier, no); })); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Mouvements de stock via douchette ou MCP */
                try { metier.SupTableUnParUn(ContexteMetier, "entmvtbar", "t_lastmodif"); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Modifications de prixs via douchette */
                try { metier.SupTableUnParUn(ContexteMetier, "entprixbar", "t_lastmodif"); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Réceptions de commandes via douchette ou MCP */
                try { metier.SupTableUnParUn(ContexteMetier, "entrecbar", "t_lastmodif"); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Eléments de transaction comptable */
                try { metier.SupTableUnParUn(ContexteMetier, "enttrabar", "t_lastmodif"); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Soldes clients */
                try { metier.SupTableUnParUn(ContexteMetier, "soldeentete", "t_lastmodif", new SupMultiligne(no => { MetierSolde.MasseDelete(ContexteMetier, no); })); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Inventaires */
                try { metier.SupTableUnParUn(ContexteMetier, "invent", "t_lastmodif", new SupMultiligne(no => { MetierInventaire.MasseDelete(ContexteMetier, no); })); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }

                /* Mailing */
                try { metier.SupTableUnParUn(ContexteMetier, "mailing", "t_lastmodif", new SupMultiligne(no => { norteRo.Metier.Client.MetierMailing.MasseDelete(ContexteMetier, no); })); } catch (Exception e) { ContexteMetier.Logs.Warning(e); }
            }
        }

        /// <summary>
        /// suppression table par table
        /// </summary>
        /// <param name="table">nom de la table</param>
		private void SupTableUnParUn(ContexteMetier ContexteMetier, string table, string refdatetable, SupMultiligne supmultiligne = null)
		{
			// Ids come from the column named no_ plus the table name, for rows whose date column
			// is at least one month old and whose quarantaine is 1. All ids are collected before
			// any deletion is issued.
			List<long> lst = new List<long>();
			ContexteMetier.SQLReader("SELECT no_" + table + " FROM " + table + " WHERE " + refdatetable+" <= '" + StringSQL.FormatSQLDate(DateTime.Now.AddMonths(-1)) + "' and quarantaine = 1", data => lst.Add(data.DataReader.GetInt64(0)));
			foreach (var no in lst)
			{ 
				if (supmultiligne == null)
				{
					// Without a callback each id gets its own low-priority replicator batch
					// holding one delete instruction, with Erreur set to false.
					var delete = new InstructionDelete(table, no.ToString());
					delete.Erreur = false;
					Instructions listinstruct = new Instructions();
					listinstruct.Add(delete);
					ContexteMetier.SendToReplicateur(listinstruct, RepCommon.Constantes.RepPriorities.Low, RepCommon.Constantes.JobTypes.Job);
				}
				else
				{
					try
					{
						// A failure for one id is logged as a warning and the remaining ids are
						// still processed.
						supmultiligne(no);
					}
					catch (Exception except)
					{
						ContexteMetier.Logs.Warning(except);
					}
				}
			}
		}
	}
}
