/*
 * Loads, lists and saves a mailing campaign: the campaign row from mailing, the voucher kinds
 * already issued from bon, and the members picked by the name and mail filters. Enregistre builds
 * one insert or update for the campaign and nests under it a bon insert for each selected member
 * and each voucher kind not yet created. It sends them in one call to the replicator, then stores
 * the new number. The Cree flag is what stops a later save from issuing the same vouchers again.
 */
using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateRecord.Block;

namespace norteRo.Metier.Client
{
    /// <summary>
    /// Une campagne de publipostage : ses filtres de clients (table membre), ses bons de remise (table bon) et son message
    /// </summary>
    public partial class MetierMailing : IMetierBlock
    {
        /// <summary>
        /// A kind of voucher is identified by its amount and end date, not by a member.
        /// </summary>
        public class Bon
        {
            public decimal Montant;
            public DateTime DateFin;

            /// <summary>
            /// Les bons de cette sorte sont déjà créés pour les clients
            /// </summary>
            public bool Cree;
        }

        public class Client
        {
            public long No_Membre;
            public string Nom, Prenom, Mail;
        }

        /// <summary>
        /// Zero means the campaign is not saved yet; Enregistre then inserts it and reads its
        /// number back.
        /// </summary>
        public long No_Mailing;
        public string Libelle = "";
        public string FiltreNom = "";
        public bool FiltreAvecMail;
        public string Sujet = "";
        public string Message = "";
        public List<Bon> Bons = new List<Bon>();

        /// <summary>
        /// Les clients que choisissent les filtres
        /// </summary>
        public List<Client> ListeClients(ContexteMetier ctx)
        {
            List<Client> clients = new List<Client>();
            // Prefix match on the lower-cased name: FiltreNom " Du" becomes "du" and matches
            // "Dupont". An empty filter keeps every member not in quarantine, and FiltreAvecMail
            // also drops members whose mail is empty.
            ctx.SQLReader(string.Format("SELECT no_membre, nom, prenom, mail FROM membre WHERE quarantaine = 0 AND LOWER(nom) LIKE '{0}%'{1} ORDER BY nom, prenom",
                StringSQL.AddSlash(FiltreNom.Trim().ToLower()), FiltreAvecMail ? " AND mail <> ''" : ""),
                r => clients.Add(new Client { No_Membre = r.DataReader.GetInt64(0), Nom = r.DataReader.GetString(1), Prenom = r.DataReader.GetString(2), Mail = r.DataReader.GetString(3) }));
            return clients;
        }

        public static MetierMailing LoadMailing(ContexteMetier ctx, long No_Mailing)
        {
            MetierMailing mailing = null;
            // mailing is set only if a row is read, which the null test below relies on.
            ctx.SQLReader("SELECT libelle, filtre_nom, filtre_avec_mail, sujet, message FROM mailing WHERE no_mailing = " + No_Mailing, r => mailing = new MetierMailing
            {
                No_Mailing = No_Mailing, Libelle = r.DataReader.GetString(0), FiltreNom = r.DataReader.GetString(1), FiltreAvecMail = r.DataReader.GetBoolean(2),
                Sujet = r.DataReader.GetString(3), Message = r.DataReader.GetString(4)
            });
            if (mailing == null)
                throw new logger.UEG_Exception(16777219, LoadResources.LoadPack.StringFormat("Le publipostage {0} n'existe pas", No_Mailing));
            // bon holds one row per member, so GROUP BY folds them into one kind per amount and
            // date pair. For example, three members with a 10 voucher ending on the same day give
            // one Bon. These kinds are marked created so they are not issued again.
            ctx.SQLReader("SELECT montant, date_fin FROM bon WHERE no_mailing = " + No_Mailing + " GROUP BY montant, date_fin ORDER BY date_fin, montant",
                r => mailing.Bons.Add(new Bon { Montant = r.DataReader.GetDecimal(0), DateFin = r.DataReader.GetDateTime(1), Cree = true }));
            return mailing;
        }

        /// <summary>
        /// Écrit la campagne par le réplicateur, avec un bon de chaque nouvelle sorte pour chacun de ses clients
        /// </summary>
        public void Enregistre(ContexteMetier ctx)
        {
            Fields champs = new Fields { new Field("libelle", Libelle), new Field("filtre_nom", FiltreNom), new Field("filtre_avec_mail", FiltreAvecMail), new Field("sujet", Sujet), new Field("message", Message) };
            // Insert when unsaved, otherwise update keyed by the campaign number.
            Instruction mailing = No_Mailing == 0 ? (Instruction)new InstructionInsert("mailing", champs) : new InstructionUpdate("mailing", champs, No_Mailing.ToString());
            // Vouchers go to the members the filters select at save time. With 2 members and 2 new
            // kinds, 4 bon inserts are nested under the campaign instruction.
            foreach (Client client in ListeClients(ctx))
                foreach (Bon bon in Bons.FindAll(b => !b.Cree))
                    mailing.Instructions.Add(new InstructionInsert("bon", new Field("no_membre", client.No_Membre), new Field("montant", bon.Montant), new Field("date_fin", bon.DateFin)));
            NoReturns retour = ctx.SendToReplicateur(new Instructions { mailing });
            // The new number comes from the replicator's return entry for the mailing table.
            if (No_Mailing == 0)
                No_Mailing = Convert.ToInt64(retour.ReturnNoReturn("mailing").Value);
            // Set only after sending, so a later save inserts vouchers only for kinds added after
            // this one.
            Bons.ForEach(b => b.Cree = true);
        }
    }
}
