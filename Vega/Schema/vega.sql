-- Schéma de la base Vega (PostgreSQL) : les tables que lisent et écrivent les parties du produit.
-- Se charge plusieurs fois sans erreur.

CREATE TABLE IF NOT EXISTS internaldatas (
    data_name VARCHAR(255) NOT NULL PRIMARY KEY,
    data_value VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS tableversion (
    nomtable VARCHAR(255) NOT NULL PRIMARY KEY,
    version NUMERIC NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS magasin (
    no_magasin BIGSERIAL PRIMARY KEY,
    code_magasin VARCHAR(20) NOT NULL DEFAULT '',
    nom VARCHAR(100) NOT NULL DEFAULT '',
    quarantaine INTEGER NOT NULL DEFAULT 0
);

-- Articles : modèles, critères (coloris), tailles, codes barres
CREATE TABLE IF NOT EXISTS theme (no_theme BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS thememodele (no_modele BIGINT NOT NULL, no_theme BIGINT NOT NULL);
CREATE TABLE IF NOT EXISTS grille_taille (no_grille_taille BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS libtaille (no_libtaille BIGSERIAL PRIMARY KEY, no_grille_taille BIGINT, libelle VARCHAR(50) NOT NULL DEFAULT '', ordre INTEGER, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS famille (no_famille BIGSERIAL PRIMARY KEY, no_rayon BIGINT, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS sous_famille (no_sous_famille BIGSERIAL PRIMARY KEY, no_famille BIGINT, libelle VARCHAR(100) NOT NULL DEFAULT '', no_grille_taille BIGINT, no_groupe_taxe BIGINT,
    no_etiquette BIGINT, no_gamme_prix BIGINT, code_rfs VARCHAR(20), code_sous_famille VARCHAR(20), no_saison BIGINT);
CREATE TABLE IF NOT EXISTS categorie1 (no_categorie1 BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS categorie2 (no_categorie2 BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS categorie3 (no_categorie3 BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS categorie4 (no_categorie4 BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS niveau1 (no_niveau1 BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS niveau2 (no_niveau2 BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS niveau3 (no_niveau3 BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS niveau4 (no_niveau4 BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS collection (no_collection BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '', date_debut DATE);
CREATE TABLE IF NOT EXISTS saison (no_saison BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS modele (no_modele BIGSERIAL PRIMARY KEY, no_sous_famille BIGINT, no_marque BIGINT, no_grille_taille BIGINT, no_groupe_taxe BIGINT,
    no_etiquette BIGINT, code_modele VARCHAR(50) NOT NULL DEFAULT '', libelle VARCHAR(100) NOT NULL DEFAULT '', no_categorie1 BIGINT, no_categorie2 BIGINT,
    no_categorie3 BIGINT, no_categorie4 BIGINT, tailleenvente INTEGER, tailleenachat INTEGER, flag INTEGER NOT NULL DEFAULT 0, volume INTEGER[],
    encombrement INTEGER, unite INTEGER, poids INTEGER, ecotaxeht NUMERIC, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS critmod (no_critmod BIGSERIAL PRIMARY KEY, no_modele BIGINT, no_collection BIGINT, libelle VARCHAR(100) NOT NULL DEFAULT '',
    no_saison BIGINT, no_sequencephoto BIGINT, no_niveau1 BIGINT, no_niveau2 BIGINT, no_niveau3 BIGINT, no_niveau4 BIGINT, pm BOOLEAN,
    quarantaine INTEGER NOT NULL DEFAULT 0, premiere_date_liv TIMESTAMP, derniere_date_liv TIMESTAMP, tag VARCHAR(50), t_dispo BOOLEAN,
    no_colisgrille BIGINT, vrac BOOLEAN);
CREATE TABLE IF NOT EXISTS code (no_code BIGSERIAL PRIMARY KEY, code VARCHAR(50) NOT NULL DEFAULT '', type INTEGER NOT NULL DEFAULT 0,
    no_codetaille BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0, maj INTEGER);
CREATE TABLE IF NOT EXISTS dispotaille (no_dispotaille BIGSERIAL PRIMARY KEY, no_libtaille BIGINT, no_critmod BIGINT);
CREATE TABLE IF NOT EXISTS critcode (no_code BIGINT PRIMARY KEY, no_critmod BIGINT, no_libtaille BIGINT, no_dispotaille BIGINT);
CREATE TABLE IF NOT EXISTS article (no_article BIGSERIAL PRIMARY KEY, no_critmod BIGINT, no_magasin BIGINT, no_libtaille BIGINT,
    cde INTEGER NOT NULL DEFAULT 0, std INTEGER NOT NULL DEFAULT 0, qlv INTEGER NOT NULL DEFAULT 0, qrc INTEGER NOT NULL DEFAULT 0, qrd INTEGER NOT NULL DEFAULT 0,
    qvt INTEGER NOT NULL DEFAULT 0, qvs INTEGER NOT NULL DEFAULT 0, qsm INTEGER NOT NULL DEFAULT 0, qrev INTEGER NOT NULL DEFAULT 0, qloc INTEGER NOT NULL DEFAULT 0,
    qret INTEGER NOT NULL DEFAULT 0, premiere_date_vte TIMESTAMP, derniere_date_vte TIMESTAMP, premier_pa NUMERIC NOT NULL DEFAULT 0,
    pa_hc NUMERIC NOT NULL DEFAULT 0, pa NUMERIC NOT NULL DEFAULT 0, pamp NUMERIC NOT NULL DEFAULT 0, pva NUMERIC NOT NULL DEFAULT 0, pvb NUMERIC NOT NULL DEFAULT 0,
    pvc NUMERIC NOT NULL DEFAULT 0, pvd NUMERIC NOT NULL DEFAULT 0, pve NUMERIC NOT NULL DEFAULT 0, pvf NUMERIC NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS pamonnaies (no_pamonnaies BIGSERIAL PRIMARY KEY, no_article BIGINT, no_monnaies BIGINT, pa_hc NUMERIC, pa NUMERIC);

-- Banque, mouvements de stock
CREATE TABLE IF NOT EXISTS comptebanque (no_comptebanque BIGSERIAL PRIMARY KEY, no_banque BIGINT, nom VARCHAR(100), domiciliation VARCHAR(100),
    codebanque VARCHAR(10), codeguichet VARCHAR(10), numerocompte VARCHAR(20), clerib VARCHAR(5));
CREATE TABLE IF NOT EXISTS entremisebanque (no_entremisebanque BIGSERIAL PRIMARY KEY, no_comptebanque BIGINT, libelle VARCHAR(100), date TIMESTAMP,
    code_remise VARCHAR(20), quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS entmvt (no_entmvt BIGSERIAL PRIMARY KEY, no_collection BIGINT, no_magasin BIGINT, no_entcde BIGINT, no_double_monnaie BIGINT,
    no_entech BIGINT, no_fournisseur BIGINT, entmulti INTEGER, code_ent INTEGER, libelle VARCHAR(100), date_ent TIMESTAMP, flag_type INTEGER, frais NUMERIC,
    multi BOOLEAN, parite NUMERIC, coef_pa NUMERIC, maj INTEGER, tag VARCHAR(50), pa NUMERIC, pv NUMERIC, pvht NUMERIC, no_invent BIGINT, date TIMESTAMP,
    quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ligmvt (no_ligmvt BIGSERIAL PRIMARY KEY, no_entmvt BIGINT, no_critmod BIGINT, no_ligcde BIGINT, code_ligne INTEGER, ligmulti INTEGER);

-- Ordres tout faits (GestionBase.Add / Update / Delete)
CREATE TABLE IF NOT EXISTS rep_replicateur (no_rep_replicateur BIGSERIAL PRIMARY KEY, url VARCHAR(255), port INTEGER, extraconf TEXT);
CREATE TABLE IF NOT EXISTS rep_token (no_rep_token BIGSERIAL PRIMARY KEY, no_rep_replicateur BIGINT, uid VARCHAR(100), type INTEGER, xml_def TEXT);
CREATE TABLE IF NOT EXISTS rep_wanted_token (no_rep_wanted_token BIGSERIAL PRIMARY KEY, no_rep_replicateur BIGINT, no_rep_replicateur_from BIGINT, date TIMESTAMP, type INTEGER);
CREATE TABLE IF NOT EXISTS alerte (no_alerte BIGSERIAL PRIMARY KEY, libelle VARCHAR(255), date TIMESTAMP, filtre TEXT, nb_jours INTEGER, type_alerte INTEGER, valeur TEXT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_userrating (no_si_userrating BIGSERIAL PRIMARY KEY, no_si_site BIGINT, no_modele BIGINT, no_membre BIGINT, date_rating TIMESTAMP,
    rate INTEGER, libelle VARCHAR(255), avis TEXT, published BOOLEAN, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS listediffusion (no_listediffusion BIGSERIAL PRIMARY KEY, libelle VARCHAR(255), shared BOOLEAN, no_profil BIGINT, destinataires TEXT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_template (no_si_template BIGSERIAL PRIMARY KEY, libelle VARCHAR(255), domain_name VARCHAR(255), path VARCHAR(255), quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_site (no_si_site BIGSERIAL PRIMARY KEY, no_vendeur BIGINT, flags INTEGER, no_profil BIGINT, caisse VARCHAR(20), no_magasin BIGINT,
    no_typecarte BIGINT, no_si_template BIGINT, lang_iso VARCHAR(10), libelle VARCHAR(255), title VARCHAR(255), description TEXT, keywords TEXT,
    main_domain_name VARCHAR(255), stock_differe BOOLEAN, closed BOOLEAN, stock_method INTEGER, no_sequencephoto BIGINT, newproducts_days INTEGER,
    mails_template TEXT, auth_id VARCHAR(255), contact_mail VARCHAR(255), payment_config TEXT, params TEXT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS mr_filtre (no_mr_filtre BIGSERIAL PRIMARY KEY, no_profil BIGINT, nom VARCHAR(255), xml_def TEXT, concerned_tables TEXT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS clavierstactile (no_clavierstactile BIGSERIAL PRIMARY KEY, libelle VARCHAR(255), donnees TEXT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS entinvbar (no_entinvbar BIGSERIAL PRIMARY KEY, libelle VARCHAR(127), no_invent BIGINT, no_magasin BIGINT, maj INTEGER, date DATE, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS invcode (no_invcode BIGSERIAL PRIMARY KEY, no_entinvbar BIGINT, code VARCHAR(50), qte_d INTEGER, maj INTEGER, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS entrecbar (no_entrecbar BIGSERIAL PRIMARY KEY, libelle VARCHAR(127), no_collection BIGINT, no_magasin BIGINT, date DATE, coef_pa NUMERIC,
    maj INTEGER, flag INTEGER, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS reccode (no_reccode BIGSERIAL PRIMARY KEY, no_entrecbar BIGINT, code VARCHAR(50), qte_d INTEGER, pa NUMERIC, pv NUMERIC, flag INTEGER, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS lienrecbar (no_entrecbar BIGINT, no_entcde BIGINT);
CREATE TABLE IF NOT EXISTS entmvtbar (no_entmvtbar BIGSERIAL PRIMARY KEY, libelle VARCHAR(127), no_collection BIGINT, no_magasin BIGINT, date DATE, maj INTEGER, flag INTEGER, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS mvtcode (no_mvtcode BIGSERIAL PRIMARY KEY, no_entmvtbar BIGINT, code VARCHAR(50), qte_d INTEGER, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS entprixbar (no_entprixbar BIGSERIAL PRIMARY KEY, libelle VARCHAR(127), no_collection BIGINT, no_magasin BIGINT, date DATE, no_soldeentete BIGINT,
    maj INTEGER, flag INTEGER, ndemarque INTEGER, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS prixcode (no_prixcode BIGSERIAL PRIMARY KEY, no_entprixbar BIGINT, code VARCHAR(50), pv NUMERIC, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS enttrabar (no_enttrabar BIGSERIAL PRIMARY KEY, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS tracode (no_tracode BIGSERIAL PRIMARY KEY, no_enttrabar BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS invent (no_invent BIGSERIAL PRIMARY KEY, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS lot (no_lot BIGSERIAL PRIMARY KEY, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS lotplan (no_lotplan BIGSERIAL PRIMARY KEY, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS entplan (no_entplan BIGSERIAL PRIMARY KEY, quarantaine INTEGER NOT NULL DEFAULT 0);

-- Ventes (NF525) et commandes web
CREATE TABLE IF NOT EXISTS ligvte (no_ligvte BIGSERIAL PRIMARY KEY, no_magasin BIGINT, caisse VARCHAR(20), date_vte TIMESTAMP, total_ttc NUMERIC, keytlr BIGINT, signature TEXT);
CREATE TABLE IF NOT EXISTS detvte (no_detvte BIGSERIAL PRIMARY KEY, no_ligvte BIGINT, no_article BIGINT, no_critmod BIGINT, qt_vte INTEGER NOT NULL DEFAULT 0,
    qteres INTEGER NOT NULL DEFAULT 0, pamp NUMERIC, date_vte TIMESTAMP, maj INTEGER);
CREATE TABLE IF NOT EXISTS duplicata (no_duplicata BIGSERIAL PRIMARY KEY, no_ligvte BIGINT, date TIMESTAMP, signature TEXT);
CREATE TABLE IF NOT EXISTS grandticket (no_ligvte BIGINT PRIMARY KEY, total_ttc NUMERIC, signature TEXT);
CREATE TABLE IF NOT EXISTS facture (no_facture BIGSERIAL PRIMARY KEY, no_ligvte BIGINT, date TIMESTAMP, total_ttc NUMERIC, quarantaine INTEGER NOT NULL DEFAULT 0, signature TEXT);
CREATE TABLE IF NOT EXISTS grandtotal (code_grandtotal BIGINT PRIMARY KEY, total_ttc NUMERIC, signature TEXT);
CREATE TABLE IF NOT EXISTS grandtotalperiode (code_grandtotalperiode BIGINT PRIMARY KEY, total_ttc NUMERIC, signature TEXT, signature_dv TEXT);
CREATE TABLE IF NOT EXISTS grandtotalperiodeexercice (code_grandtotalperiodeexercice BIGINT PRIMARY KEY, total_ttc NUMERIC, signature TEXT, signature_dv TEXT);
CREATE TABLE IF NOT EXISTS si_entcdecli (no_si_entcdecli BIGSERIAL PRIMARY KEY, etat INTEGER NOT NULL DEFAULT 0, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS si_ligcdecli (no_si_ligcdecli BIGSERIAL PRIMARY KEY, no_si_entcdecli BIGINT, no_critmod BIGINT);
CREATE TABLE IF NOT EXISTS si_detcdecli (no_si_detcdecli BIGSERIAL PRIMARY KEY, no_si_ligcdecli BIGINT, no_article BIGINT, qte_cde INTEGER NOT NULL DEFAULT 0,
    qte_exp INTEGER NOT NULL DEFAULT 0, qte_annul INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ligvtecdecli (no_si_entcdecli BIGINT, no_ligvte BIGINT);

-- L'agrégat array_accum (exemple de la documentation PostgreSQL)
CREATE OR REPLACE AGGREGATE array_accum (anycompatible) (sfunc = array_append, stype = anycompatiblearray, initcond = '{}');

-- Réplicateur : utilisateurs, profils et droits, file des opérations, journaux
CREATE TABLE IF NOT EXISTS profil (no_profil BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '', token_type INTEGER NOT NULL DEFAULT 2, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS profil_droit (no_profil BIGINT NOT NULL, droit VARCHAR(100) NOT NULL, PRIMARY KEY (no_profil, droit));
CREATE TABLE IF NOT EXISTS utilisateur (no_utilisateur BIGSERIAL PRIMARY KEY, login VARCHAR(100) NOT NULL UNIQUE, motpasse VARCHAR(64) NOT NULL,
    no_profil BIGINT, no_magasin BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS operations (no_operations BIGSERIAL PRIMARY KEY, date TIMESTAMP NOT NULL DEFAULT now(), flag INTEGER NOT NULL DEFAULT 1,
    utilisateur VARCHAR(100), xml_def TEXT, erreur TEXT);
CREATE TABLE IF NOT EXISTS journaux (no_journaux BIGSERIAL PRIMARY KEY, journalid VARCHAR(255), processid VARCHAR(64), nurid INTEGER, niveau INTEGER,
    date TIMESTAMP, message TEXT);
CREATE TABLE IF NOT EXISTS cron_tache (no_cron_tache BIGSERIAL PRIMARY KEY, tache VARCHAR(255) NOT NULL, args_xml TEXT NOT NULL DEFAULT '', no_profil BIGINT,
    intervalle_minutes INTEGER NOT NULL DEFAULT 1440, prochaine TIMESTAMP NOT NULL DEFAULT now(), actif BOOLEAN NOT NULL DEFAULT true);
CREATE TABLE IF NOT EXISTS cron_historique (no_cron_historique BIGSERIAL PRIMARY KEY, no_cron_tache BIGINT, date TIMESTAMP NOT NULL DEFAULT now(), iserror BOOLEAN, message TEXT);
-- 012 Client : recalcul du PAMP, purge des données en quarantaine, montée des fichiers de douchette, échange de mouvements entre licences
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS ville VARCHAR(100);
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS t_nomsociete VARCHAR(100);
ALTER TABLE article ADD COLUMN IF NOT EXISTS stock INTEGER NOT NULL DEFAULT 0;
ALTER TABLE article ADD COLUMN IF NOT EXISTS pvaht NUMERIC NOT NULL DEFAULT 0;
ALTER TABLE code ADD COLUMN IF NOT EXISTS no_magasin BIGINT;
ALTER TABLE critcode ADD COLUMN IF NOT EXISTS no_critcode BIGSERIAL;
ALTER TABLE critcode ADD COLUMN IF NOT EXISTS mode INTEGER NOT NULL DEFAULT 0;
ALTER TABLE collection ADD COLUMN IF NOT EXISTS tagmeta VARCHAR(100) NOT NULL DEFAULT '';
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS keytlr BIGINT;
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS tagmeta VARCHAR(100) NOT NULL DEFAULT '';
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS annulation BOOLEAN NOT NULL DEFAULT false;
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP DEFAULT now();
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_entvte BIGINT;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP DEFAULT now();
ALTER TABLE facture ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP DEFAULT now();
ALTER TABLE entrecbar ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP DEFAULT now();
ALTER TABLE entmvtbar ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP DEFAULT now();
ALTER TABLE entprixbar ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP DEFAULT now();
ALTER TABLE enttrabar ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP DEFAULT now();
ALTER TABLE invent ADD COLUMN IF NOT EXISTS t_lastmodif TIMESTAMP DEFAULT now();
ALTER TABLE reccode ADD COLUMN IF NOT EXISTS qte_m INTEGER NOT NULL DEFAULT 0;
ALTER TABLE reccode ADD COLUMN IF NOT EXISTS maj INTEGER NOT NULL DEFAULT 0;
ALTER TABLE mvtcode ADD COLUMN IF NOT EXISTS qte_m INTEGER NOT NULL DEFAULT 0;
ALTER TABLE mvtcode ADD COLUMN IF NOT EXISTS maj INTEGER NOT NULL DEFAULT 0;
ALTER TABLE prixcode ADD COLUMN IF NOT EXISTS maj INTEGER NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS detmvt (no_detmvt BIGSERIAL PRIMARY KEY, no_ligmvt BIGINT, no_article BIGINT, qt_liv INTEGER NOT NULL DEFAULT 0, pa_hc NUMERIC, pa NUMERIC,
    pv NUMERIC, t_flag_type INTEGER, t_maj INTEGER, t_lastmodif TIMESTAMP DEFAULT now());
CREATE TABLE IF NOT EXISTS entcde (no_entcde BIGSERIAL PRIMARY KEY, no_magasin BIGINT, no_fournisseur BIGINT, no_collection BIGINT, no_entcdelien BIGINT,
    no_double_monnaie BIGINT, date_ent TIMESTAMP, flag_type INTEGER, libelle VARCHAR(100), tag VARCHAR(50), tagmeta VARCHAR(100) NOT NULL DEFAULT '', keytlr BIGINT,
    maj INTEGER, coef_pa NUMERIC, annulation BOOLEAN NOT NULL DEFAULT false, quarantaine INTEGER NOT NULL DEFAULT 0, t_lastmodif TIMESTAMP DEFAULT now());
CREATE TABLE IF NOT EXISTS ligcde (no_ligcde BIGSERIAL PRIMARY KEY, no_entcde BIGINT, no_critmod BIGINT, date_liv TIMESTAMP);
CREATE TABLE IF NOT EXISTS detcde (no_detcde BIGSERIAL PRIMARY KEY, no_ligcde BIGINT, no_article BIGINT, qt_cde INTEGER NOT NULL DEFAULT 0, qt_ann INTEGER NOT NULL DEFAULT 0,
    pa_hc NUMERIC, pa NUMERIC, pv NUMERIC);
CREATE TABLE IF NOT EXISTS fournisseur (no_fournisseur BIGSERIAL PRIMARY KEY, tagmeta VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS marque (no_marque BIGSERIAL PRIMARY KEY, no_fournisseur BIGINT, tagmeta VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS lienfourmarque (no_fournisseur BIGINT, no_marque BIGINT);
CREATE TABLE IF NOT EXISTS mvtent (no_mvtent BIGSERIAL PRIMARY KEY, libelle VARCHAR(100), quarantaine INTEGER NOT NULL DEFAULT 0, t_lastmodif TIMESTAMP DEFAULT now());
CREATE TABLE IF NOT EXISTS mvtmagasin (no_mvtmagasin BIGSERIAL PRIMARY KEY, no_mvtent BIGINT, no_magasin BIGINT, no_collection BIGINT, code_ent INTEGER, keytlr BIGINT,
    typeent INTEGER, soustype INTEGER, datevaleur TIMESTAMP, maj INTEGER, tag VARCHAR(50), tagmeta VARCHAR(100) NOT NULL DEFAULT '',
    annulation BOOLEAN NOT NULL DEFAULT false, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS mvtmagasinlien (no_mvtmagasinref BIGINT, no_mvtmagasinvers BIGINT);
CREATE TABLE IF NOT EXISTS mvtlig (no_mvtlig BIGSERIAL PRIMARY KEY, no_mvtmagasin BIGINT, no_critmod BIGINT);
CREATE TABLE IF NOT EXISTS mvtdet (no_mvtdet BIGSERIAL PRIMARY KEY, no_mvtlig BIGINT, no_article BIGINT, qt_mvt INTEGER NOT NULL DEFAULT 0, pcf NUMERIC, paht NUMERIC,
    pvttc NUMERIC, t_sens INTEGER, t_datevaleur TIMESTAMP, t_typeent INTEGER, t_maj INTEGER, t_lastmodif TIMESTAMP DEFAULT now());
CREATE TABLE IF NOT EXISTS entvte (no_entvte BIGSERIAL PRIMARY KEY, no_magasin BIGINT, caisse VARCHAR(20), date_vte TIMESTAMP);
CREATE TABLE IF NOT EXISTS entech (no_entech BIGSERIAL PRIMARY KEY, quarantaine INTEGER NOT NULL DEFAULT 0, t_lastmodif TIMESTAMP DEFAULT now());
CREATE TABLE IF NOT EXISTS encadrement (no_encadrement BIGSERIAL PRIMARY KEY);
CREATE TABLE IF NOT EXISTS soldeentete (no_soldeentete BIGSERIAL PRIMARY KEY, no_encadrement_en_cours BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0,
    t_lastmodif TIMESTAMP DEFAULT now());
CREATE TABLE IF NOT EXISTS soldemagasin (no_soldemagasin BIGSERIAL PRIMARY KEY, no_soldeentete BIGINT, no_magasin BIGINT);
CREATE TABLE IF NOT EXISTS mailing (no_mailing BIGSERIAL PRIMARY KEY, quarantaine INTEGER NOT NULL DEFAULT 0, t_lastmodif TIMESTAMP DEFAULT now());
CREATE TABLE IF NOT EXISTS detmvtbar (no_detmvt BIGINT, no_entmvt BIGINT, qt_liv INTEGER, qt_liv2 INTEGER, no_codetaille BIGINT);
CREATE TABLE IF NOT EXISTS ligmvtbar (no_ligmvtbar BIGSERIAL PRIMARY KEY);
-- Les lignes suivent leur entête (la purge des quarantaines ne supprime que les entêtes) ; NOT VALID : une base déjà chargée garde ses orphelins
ALTER TABLE ligmvt DROP CONSTRAINT IF EXISTS ligmvt_no_entmvt_fkey, ADD CONSTRAINT ligmvt_no_entmvt_fkey FOREIGN KEY (no_entmvt) REFERENCES entmvt ON DELETE CASCADE NOT VALID;
ALTER TABLE detmvt DROP CONSTRAINT IF EXISTS detmvt_no_ligmvt_fkey, ADD CONSTRAINT detmvt_no_ligmvt_fkey FOREIGN KEY (no_ligmvt) REFERENCES ligmvt ON DELETE CASCADE NOT VALID;
ALTER TABLE ligcde DROP CONSTRAINT IF EXISTS ligcde_no_entcde_fkey, ADD CONSTRAINT ligcde_no_entcde_fkey FOREIGN KEY (no_entcde) REFERENCES entcde ON DELETE CASCADE NOT VALID;
ALTER TABLE detcde DROP CONSTRAINT IF EXISTS detcde_no_ligcde_fkey, ADD CONSTRAINT detcde_no_ligcde_fkey FOREIGN KEY (no_ligcde) REFERENCES ligcde ON DELETE CASCADE NOT VALID;
ALTER TABLE reccode DROP CONSTRAINT IF EXISTS reccode_no_entrecbar_fkey, ADD CONSTRAINT reccode_no_entrecbar_fkey FOREIGN KEY (no_entrecbar) REFERENCES entrecbar ON DELETE CASCADE NOT VALID;
ALTER TABLE mvtcode DROP CONSTRAINT IF EXISTS mvtcode_no_entmvtbar_fkey, ADD CONSTRAINT mvtcode_no_entmvtbar_fkey FOREIGN KEY (no_entmvtbar) REFERENCES entmvtbar ON DELETE CASCADE NOT VALID;
ALTER TABLE prixcode DROP CONSTRAINT IF EXISTS prixcode_no_entprixbar_fkey, ADD CONSTRAINT prixcode_no_entprixbar_fkey FOREIGN KEY (no_entprixbar) REFERENCES entprixbar ON DELETE CASCADE NOT VALID;
ALTER TABLE tracode DROP CONSTRAINT IF EXISTS tracode_no_enttrabar_fkey, ADD CONSTRAINT tracode_no_enttrabar_fkey FOREIGN KEY (no_enttrabar) REFERENCES enttrabar ON DELETE CASCADE NOT VALID;

-- Les articles manquants d'un critère : un par taille (disponible ou codée) et par magasin actif
CREATE OR REPLACE FUNCTION creation_article_ralrifen(p_no_critmod BIGINT) RETURNS INTEGER AS $$
DECLARE
    nb INTEGER;
BEGIN
    INSERT INTO article (no_critmod, no_libtaille, no_magasin)
    SELECT p_no_critmod, t.no_libtaille, m.no_magasin
    FROM (SELECT no_libtaille FROM dispotaille WHERE no_critmod = p_no_critmod
          UNION SELECT no_libtaille FROM critcode WHERE no_critmod = p_no_critmod) AS t
    CROSS JOIN magasin AS m
    WHERE t.no_libtaille IS NOT NULL AND m.quarantaine = 0
      AND NOT EXISTS (SELECT 1 FROM article AS a WHERE a.no_critmod = p_no_critmod AND a.no_libtaille = t.no_libtaille AND a.no_magasin = m.no_magasin);
    GET DIAGNOSTICS nb = ROW_COUNT;
    RETURN nb;
END;
$$ LANGUAGE plpgsql;

-- 005/009 Paramètres des profils d'utilisateurs (chargés par le poste à la connexion)
CREATE TABLE IF NOT EXISTS params_profil (no_profil BIGINT NOT NULL, params_key VARCHAR(100) NOT NULL, params_value TEXT NOT NULL DEFAULT '', PRIMARY KEY (no_profil, params_key));
-- 004 Ralvemex : exportation SED (articles, commandes fournisseurs, transferts, commandes clients) et mise à jour des transferts
CREATE TABLE IF NOT EXISTS params_base (params_key VARCHAR(100) PRIMARY KEY, params_value TEXT);
CREATE TABLE IF NOT EXISTS filecontrol (no_filecontrol BIGSERIAL PRIMARY KEY, md5 VARCHAR(32) NOT NULL, size BIGINT NOT NULL, type INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS pays (no_pays BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '', codeiso VARCHAR(10) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS adresses (no_adresses BIGSERIAL PRIMARY KEY, adresse1 VARCHAR(100) NOT NULL DEFAULT '', adresse2 VARCHAR(100) NOT NULL DEFAULT '',
    adresse3 VARCHAR(100) NOT NULL DEFAULT '', code_postal VARCHAR(20) NOT NULL DEFAULT '', ville VARCHAR(100) NOT NULL DEFAULT '', tel1 VARCHAR(30) NOT NULL DEFAULT '', no_pays BIGINT);
CREATE TABLE IF NOT EXISTS familleclient (no_familleclient BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '', no_adresses BIGINT);
CREATE TABLE IF NOT EXISTS membre (no_membre BIGSERIAL PRIMARY KEY, nom VARCHAR(100) NOT NULL DEFAULT '', prenom VARCHAR(100) NOT NULL DEFAULT '', mail VARCHAR(255) NOT NULL DEFAULT '',
    no_familleclient BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS carte (no_carte BIGSERIAL PRIMARY KEY, no_membre BIGINT, quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS codecarte (no_carte BIGINT, no_code BIGINT);
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS adresse1 VARCHAR(100) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS adresse2 VARCHAR(100) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS adresse3 VARCHAR(100) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS code_postal VARCHAR(20) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS tel1 VARCHAR(30) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS mail1 VARCHAR(255) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_pays BIGINT;
ALTER TABLE detcde ADD COLUMN IF NOT EXISTS qt_liv INTEGER NOT NULL DEFAULT 0;
ALTER TABLE entcde ALTER COLUMN tag SET DEFAULT '';
ALTER TABLE mvtmagasin ALTER COLUMN tag SET DEFAULT '';
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS no_magasinlien BIGINT;
ALTER TABLE mvtlig ADD COLUMN IF NOT EXISTS code_ligne INTEGER NOT NULL DEFAULT 0;
ALTER TABLE mvtdet ADD COLUMN IF NOT EXISTS qt_cde INTEGER NOT NULL DEFAULT 0;
ALTER TABLE mvtdet ADD COLUMN IF NOT EXISTS qt_a INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS no_si_site BIGINT;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS date_cde TIMESTAMP;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS typecommande INTEGER NOT NULL DEFAULT 0;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS no_adresses BIGINT;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS no_membre BIGINT;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS no_si_transporteur BIGINT;
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS refrelais VARCHAR(50) NOT NULL DEFAULT '';
ALTER TABLE si_entcdecli ADD COLUMN IF NOT EXISTS tag VARCHAR(50) NOT NULL DEFAULT '';
ALTER TABLE si_ligcdecli ADD COLUMN IF NOT EXISTS codeligne INTEGER NOT NULL DEFAULT 0;

-- 001/010/011/016/017 Recherche, définitions de rapports, publipostage, ventes NF525 et valeurs des rapports
CREATE TABLE IF NOT EXISTS definitions (no_definitions BIGSERIAL PRIMARY KEY, categorie INTEGER NOT NULL DEFAULT 2, libelle VARCHAR(255) NOT NULL DEFAULT '',
    chemin VARCHAR(255) NOT NULL DEFAULT '', no_profil BIGINT, uid VARCHAR(64) NOT NULL DEFAULT '', selecteur VARCHAR(100) NOT NULL DEFAULT '',
    xml_def TEXT NOT NULL DEFAULT '', quarantaine INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS membre (no_membre BIGSERIAL PRIMARY KEY);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS nom VARCHAR(100) NOT NULL DEFAULT '';
ALTER TABLE membre ADD COLUMN IF NOT EXISTS prenom VARCHAR(100) NOT NULL DEFAULT '';
ALTER TABLE membre ADD COLUMN IF NOT EXISTS mail VARCHAR(255) NOT NULL DEFAULT '';
ALTER TABLE membre ADD COLUMN IF NOT EXISTS quarantaine INTEGER NOT NULL DEFAULT 0;
ALTER TABLE mailing ADD COLUMN IF NOT EXISTS libelle VARCHAR(255) DEFAULT '';
ALTER TABLE mailing ADD COLUMN IF NOT EXISTS filtre_nom VARCHAR(100) DEFAULT '';
ALTER TABLE mailing ADD COLUMN IF NOT EXISTS filtre_avec_mail BOOLEAN NOT NULL DEFAULT false;
ALTER TABLE mailing ADD COLUMN IF NOT EXISTS sujet VARCHAR(255) DEFAULT '';
ALTER TABLE mailing ADD COLUMN IF NOT EXISTS message TEXT DEFAULT '';
CREATE TABLE IF NOT EXISTS bon (no_bon BIGSERIAL PRIMARY KEY);
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_mailing BIGINT;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_membre BIGINT;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS montant NUMERIC NOT NULL DEFAULT 0;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS date_fin DATE;
CREATE TABLE IF NOT EXISTS regvte (no_regvte BIGSERIAL PRIMARY KEY, no_ligvte BIGINT, type VARCHAR(50) NOT NULL DEFAULT '', rg NUMERIC NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS photo (no_photo BIGSERIAL PRIMARY KEY, data BYTEA);
CREATE TABLE IF NOT EXISTS listesequencephoto (no_listesequencephoto BIGSERIAL PRIMARY KEY, no_sequencephoto BIGINT, index INTEGER NOT NULL DEFAULT 0, no_photo BIGINT);
-- 002 Clients et 007 Ralvemex : clients (familleclient) et leurs membres, cartes et leurs types, mouvements des cartes,
-- comptes achats, mémos, adresses, bons, factures, bons de remise automatiques, codes postaux
CREATE TABLE IF NOT EXISTS code_postal (no_code_postal BIGSERIAL PRIMARY KEY);
ALTER TABLE code_postal ADD COLUMN IF NOT EXISTS code_poste VARCHAR(10) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS ville VARCHAR(100) NOT NULL DEFAULT '';
CREATE TABLE IF NOT EXISTS typecarte (no_typecarte BIGSERIAL PRIMARY KEY);
ALTER TABLE typecarte ADD COLUMN IF NOT EXISTS libelle VARCHAR(100) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS interne BOOLEAN NOT NULL DEFAULT false;
CREATE TABLE IF NOT EXISTS mvtcarte (no_mvtcarte BIGSERIAL PRIMARY KEY);
ALTER TABLE mvtcarte ADD COLUMN IF NOT EXISTS no_carte BIGINT, ADD COLUMN IF NOT EXISTS date TIMESTAMP NOT NULL DEFAULT now(),
    ADD COLUMN IF NOT EXISTS libelle VARCHAR(100) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS points NUMERIC NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS compteachat (no_compteachat BIGSERIAL PRIMARY KEY);
ALTER TABLE compteachat ADD COLUMN IF NOT EXISTS no_membre BIGINT, ADD COLUMN IF NOT EXISTS date TIMESTAMP NOT NULL DEFAULT now(),
    ADD COLUMN IF NOT EXISTS libelle VARCHAR(255) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS montant NUMERIC NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS memo (no_memo BIGSERIAL PRIMARY KEY);
ALTER TABLE memo ADD COLUMN IF NOT EXISTS no_membre BIGINT, ADD COLUMN IF NOT EXISTS date TIMESTAMP NOT NULL DEFAULT now(), ADD COLUMN IF NOT EXISTS texte TEXT NOT NULL DEFAULT '';
CREATE TABLE IF NOT EXISTS bon (no_bon BIGSERIAL PRIMARY KEY);
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_membre BIGINT, ADD COLUMN IF NOT EXISTS date TIMESTAMP NOT NULL DEFAULT now(),
    ADD COLUMN IF NOT EXISTS montant NUMERIC NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS ferme BOOLEAN NOT NULL DEFAULT false;
CREATE TABLE IF NOT EXISTS chequeauto (no_chequeauto BIGSERIAL PRIMARY KEY);
ALTER TABLE chequeauto ADD COLUMN IF NOT EXISTS libelle VARCHAR(100) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS seuil NUMERIC NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS montant NUMERIC NOT NULL DEFAULT 0;
ALTER TABLE carte ADD COLUMN IF NOT EXISTS no_typecarte BIGINT;
ALTER TABLE adresses ADD COLUMN IF NOT EXISTS no_membre BIGINT;
ALTER TABLE facture ADD COLUMN IF NOT EXISTS no_membre BIGINT;

-- 013 Plans d'achats : en-têtes (entplan) et lignes (detplan) des plans, axes et chiffres qu'ils lisent
CREATE TABLE IF NOT EXISTS rayon (no_rayon BIGSERIAL PRIMARY KEY, libelle VARCHAR(100) NOT NULL DEFAULT '');
ALTER TABLE marque ADD COLUMN IF NOT EXISTS libelle VARCHAR(100) NOT NULL DEFAULT '';
ALTER TABLE detcde ADD COLUMN IF NOT EXISTS qt_liv INTEGER NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvht NUMERIC NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS remise NUMERIC NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS solde NUMERIC NOT NULL DEFAULT 0;
ALTER TABLE entplan ADD COLUMN IF NOT EXISTS libelle VARCHAR(100) NOT NULL DEFAULT '', ADD COLUMN IF NOT EXISTS no_collection BIGINT,
    ADD COLUMN IF NOT EXISTS no_collectionref BIGINT, ADD COLUMN IF NOT EXISTS niveaudetail INTEGER NOT NULL DEFAULT 0,
    ADD COLUMN IF NOT EXISTS niveausaisie INTEGER NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS filtrexml TEXT,
    ADD COLUMN IF NOT EXISTS maj INTEGER NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS detplan (no_detplan BIGSERIAL PRIMARY KEY, no_entplan BIGINT NOT NULL, no_rayon BIGINT, no_famille BIGINT, no_sous_famille BIGINT,
    no_magasin BIGINT, no_marque BIGINT, no_categorie1 BIGINT, no_categorie2 BIGINT, no_categorie3 BIGINT, no_categorie4 BIGINT, no_niveau1 BIGINT,
    no_niveau2 BIGINT, no_niveau3 BIGINT, no_niveau4 BIGINT, no_libtaille BIGINT,
    qtestodeb INTEGER NOT NULL DEFAULT 0, pastodeb NUMERIC NOT NULL DEFAULT 0, qtestofin INTEGER NOT NULL DEFAULT 0, pastofin NUMERIC NOT NULL DEFAULT 0,
    qtecde INTEGER NOT NULL DEFAULT 0, pacde NUMERIC NOT NULL DEFAULT 0, qtevte INTEGER NOT NULL DEFAULT 0, pavte NUMERIC NOT NULL DEFAULT 0,
    qtevts INTEGER NOT NULL DEFAULT 0, pavts NUMERIC NOT NULL DEFAULT 0, qteencours INTEGER NOT NULL DEFAULT 0, paencours NUMERIC NOT NULL DEFAULT 0,
    qterestcde INTEGER NOT NULL DEFAULT 0, parestcde NUMERIC NOT NULL DEFAULT 0, qtesai INTEGER NOT NULL DEFAULT 0, pasai NUMERIC NOT NULL DEFAULT 0,
    ca NUMERIC NOT NULL DEFAULT 0, remise NUMERIC NOT NULL DEFAULT 0, solde NUMERIC NOT NULL DEFAULT 0);
CREATE INDEX IF NOT EXISTS detplan_no_entplan ON detplan (no_entplan);
