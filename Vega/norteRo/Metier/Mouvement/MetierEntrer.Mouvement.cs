/*
 * Finds the next pending stock document in the local database (a supplier order, a goods movement
 * or a shop movement) and imports it as an order, a plain reception or a reception against an
 * existing order. GetMouvement selects the single row with the lowest keytlr above the TagMax
 * watermark across the three tables. It builds a Mouvement from that row's header and lines and
 * attaches the tag of any document it cancels. ImportationMouvement applies that cancellation,
 * skips duplicates by TagMeta, resolves shop, supplier, collection and barcodes, then groups lines
 * by critmod and planned date. The groups go either to MetierRecCde or to SauveReception, which
 * writes them in one transaction. Both public methods wait on Semaphore for their whole body and
 * release it in finally.
 */
using ralrifen_Systeme;
using RepCommon;
using RepGestionBase;
using RepMetier;
using System;
using System.Collections.Generic;
using TemplateObjet;

namespace norteRo.Metier.Mouvement
{
	public partial class MetierEntrer : CMetier, IOptionOArondi
	{
		public partial class Mouvement
		{
			/// <summary>
			/// Returns null when no row qualifies or when the header query sets no Keytlr.
			/// Otherwise it returns one Mouvement; cancelling or cancelled documents come back with
			/// empty Details.
			/// </summary>
			public static Mouvement GetMouvement(ContexteMetier ContexteMetier, MetaCentral.MetaComportement metacomportement, string TagMax, string LicenceID = null)
			{
				try
				{
					Semaphore.Wait();
					// Keytlr stays 0 when TagMax is not a known tag, so the search then starts
					// from the lowest keytlr.
					long Keytlr = 0;
					if (MetaCentral.TagExiste(TagMax))
					{
						Keytlr = MetaCentral.GetKeytlr(TagMax, ContexteMetier.IOLicence.LicenceID);
					}
					long? no_ent = null;
					int? type = null;
					long? keytlrlocal = null;
					// Candidates must have maj = 2, an empty tagmeta, no quarantine and a shop in
					// metacomportement.Magasins. Orders also need a supplier tag with the licence
					// prefix. Goods movements accept that supplier test or, without a supplier, at
					// least one line whose brand tag matches. Shop movements need typeent 64, 128
					// or 192 and a matching brand. With a null LicenceID the pattern is just '%',
					// which matches any tag. ORDER BY keytlr LIMIT 1 yields one document per call,
					// lowest keytlr first.
					ContexteMetier.SQLReader($@"SELECT type, no, keytlr FROM (
SELECT 0 as type, no_entcde as no,  keytlr FROM entcde as e LEFT JOIN magasin USING(no_magasin) WHERE keytlr > {Keytlr} and keytlr is not null and code_magasin IN({StringSQL.GenerationIN(metacomportement.Magasins)}) and maj = 2 and COALESCE(tagmeta, '') = '' and e.quarantaine = 0 and no_fournisseur IN(SELECT no_fournisseur FROM fournisseur WHERE COALESCE(tagmeta, '') like '{(LicenceID != null ? MetaCentral.GetTagLike(LicenceID) : "")}%')
UNION 
SELECT distinct 1 as type, no_entmvt as no,  keytlr FROM entmvt as e LEFT JOIN magasin USING(no_magasin) WHERE keytlr > {Keytlr} and keytlr is not null and code_magasin IN({StringSQL.GenerationIN(metacomportement.Magasins)}) and maj = 2 and COALESCE(tagmeta, '') = '' and e.quarantaine = 0 and e.flag_type != 143 and e.flag_type <= 256 and (no_fournisseur IN(SELECT no_fournisseur FROM fournisseur WHERE COALESCE(tagmeta, '') like '{(LicenceID != null ? MetaCentral.GetTagLike(LicenceID) : "")}%') or (no_fournisseur is null and 
(SELECT count(*) FROM ligmvt as l LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) LEFT JOIN marque USING(no_marque) WHERE l.no_entmvt = e.no_entmvt and no_marque IN(SELECT no_marque FROM marque WHERE COALESCE(tagmeta, '') like '{(LicenceID != null ? MetaCentral.GetTagLike(LicenceID) : "")}%')) > 0))
UNION 
SELECT 2 as type, no_mvtmagasin as no,  keytlr FROM mvtmagasin as e LEFT JOIN magasin USING(no_magasin) WHERE keytlr > {Keytlr} and keytlr is not null and code_magasin IN({StringSQL.GenerationIN(metacomportement.Magasins)}) and maj = 2 and COALESCE(tagmeta, '') = '' and e.quarantaine = 0 and typeent IN(64, 128, 192) and 
(SELECT count(*) FROM mvtlig as l LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) LEFT JOIN marque USING(no_marque) WHERE l.no_mvtmagasin = e.no_mvtmagasin and no_marque IN(SELECT no_marque FROM marque WHERE COALESCE(tagmeta, '') like '{(LicenceID != null ? MetaCentral.GetTagLike(LicenceID) : "")}%')) > 0
) as r ORDER BY keytlr LIMIT 1", data =>
					{
						// type names the source table (0 entcde, 1 entmvt, 2 mvtmagasin) and
						// chooses the header and detail queries below.
						type = data.DataReader.GetInt32(0);
						no_ent = data.DataReader.GetInt64(1);
						keytlrlocal = data.DataReader.GetInt64(2);
					});

					if (no_ent.HasValue)
					{
						string sql = "";

						string sqldetail = "";
						string entity = "";

						// All three header queries return the same 14 columns, so the single
						// reader below serves every type. Column 11 is a label for types 0 and 1,
						// but a movement number for type 2.
						switch (type)
						{
							case 0:
								// For orders, columns 3 and 4 belong to the order named by
								// no_entcdelien. The detail quantity is ordered minus cancelled,
								// and date_liv supplies the planned date.
								sql = $@"SELECT 0, code_magasin, e.date_ent,  ec.tagmeta, ec.keytlr, e.flag_type, e.no_fournisseur, f.tagmeta, e.no_collection, co.tagmeta, e.annulation, e.libelle, e.tag, e.libelle FROM entcde as e LEFT JOIN magasin USING(no_magasin) LEFT JOIN fournisseur as f USING(no_fournisseur) LEFT JOIN collection as co USING(no_collection) LEFT JOIN entcde As ec on(ec.no_entcde = e.no_entcdelien) WHERE e.no_entcde = {no_ent}";

								sqldetail = $@"SELECT
(SELECT max(code) FROM code LEFT JOIN critcode AS cc USING(no_code) WHERE type = 1 and cc.no_critmod = a.no_critmod and cc.no_libtaille = a.no_libtaille), d.qt_cde - d.qt_ann, d.pa_hc, d.pa, d.pv, date_liv
FROM entcde LEFT JOIN ligcde USING(no_entcde) LEFT JOIN detcde as d USING(no_ligcde) LEFT JOIN article AS a USING(no_article) WHERE no_entcde = {no_ent}";
								entity = "entcde";
								break;
							case 1:
								// For goods movements, the linked order comes through no_entcde
								// and the quantity is the delivered quantity, with no planned
								// date.
								sql = $@"SELECT 1, code_magasin, e.date_ent, ec.tagmeta, ec.keytlr, e.flag_type, e.no_fournisseur, f.tagmeta, e.no_collection, co.tagmeta, e.annulation, e.libelle, e.tag, e.libelle  FROM entmvt as e LEFT JOIN magasin USING(no_magasin)  LEFT JOIN fournisseur as f USING(no_fournisseur) LEFT JOIN collection as co USING(no_collection) LEFT JOIN entcde As ec USING(no_entcde) WHERE no_entmvt = {no_ent}";

								sqldetail = $@"SELECT
(SELECT max(code) FROM code LEFT JOIN critcode AS cc USING(no_code) WHERE type = 1 and cc.no_critmod = a.no_critmod and cc.no_libtaille = a.no_libtaille), d.qt_liv, d.pa_hc, d.pa, d.pv, null
FROM entmvt LEFT JOIN ligmvt USING(no_entmvt) LEFT JOIN detmvt as d USING(no_ligmvt) LEFT JOIN article AS a USING(no_article) WHERE no_entmvt = {no_ent}";
								entity = "entmvt";
								break;
							case 2:
								// Shop movements return null link, flag type and supplier columns,
								// so the reader sets TypeEntete to AjustementTransfert. Column 10
								// is also true when the low 16 bits of soustype are all set.
								// Column 11 is a cancelled mvtmagasin linked to this one through
								// mvtmagasinlien, and quantities are signed by t_sens.
								sql = $@"SELECT 2, code_magasin, datevaleur, null, null, null, null, null, e.no_collection, co.tagmeta, e.annulation or (soustype & 65535) = 65535, (select no_mvtmagasin from mvtmagasin as m left join mvtmagasinlien ml ON(ml.no_mvtmagasinref = m.no_mvtmagasin) WHERE ml.no_mvtmagasinvers = e.no_mvtmagasin and m.annulation = true), e.tag, me.libelle FROM mvtmagasin as e LEFT JOIN magasin USING(no_magasin) LEFT JOIN collection as co USING(no_collection) LEFT JOIN mvtent as me USING(no_mvtent) WHERE no_mvtmagasin = {no_ent}";

								sqldetail = $@"SELECT
(SELECT max(code) FROM code LEFT JOIN critcode AS cc USING(no_code) WHERE type = 1 and cc.no_critmod = a.no_critmod and cc.no_libtaille = a.no_libtaille), d.qt_mvt * d.t_sens , d.pcf, d.paht, d.pvttc, null
FROM mvtmagasin LEFT JOIN mvtlig USING(no_mvtmagasin) LEFT JOIN mvtdet as d USING(no_mvtlig) LEFT JOIN article AS a USING(no_article) WHERE no_mvtmagasin = {no_ent}";
								entity = "mvtmagasin";
								break;
						}

						Mouvement mvt = new Mouvement();

						// These carry column 11 out of the reader callback into the cancellation
						// lookup that follows it.
						string infoannulation = "";
						long no_collection = 0;
						long? nomvtannulation = null;

						ContexteMetier.SQLReader(sql, data =>
						{
							// i walks the 14 columns in order. Each branch must advance it exactly
							// once per column, using the pattern IsDBNull(i++) and then reading at
							// i - 1.
							int i = 0;
							mvt.Keytlr = keytlrlocal.Value;
							mvt.Type = data.DataReader.GetInt32(i++);
							mvt.CodeMagasin = data.DataReader.GetInt32(i++);
							mvt.DateMouvement = data.DataReader.GetDateTime(i++);
							mvt.TagLien = null;
							// Example: a link tag of "  " trims to "", so the tag is derived from
							// the linked keytlr in column 4. A non-blank tag skips column 4
							// instead.
							if (!data.DataReader.IsDBNull(i++))
							{
								mvt.TagLien = data.DataReader.GetString(i - 1).Trim();
								if (mvt.TagLien == "")
								{
									mvt.TagLien = MetaCentral.GetTagKeyTlr(data.DataReader.GetInt64(i++), ContexteMetier.IOLicence.LicenceID);
								}
								else
								{
									i++;
								}
							}
							else
							{
								i++;
							}
							// Column 5, the flag type, is converted through the overload that
							// matches the source table. For type 2 the column is null, so the else
							// branch runs.
							if (!data.DataReader.IsDBNull(i++))
							{
								switch (mvt.Type)
								{
									case 0:
										mvt.TypeEntete = (TypeConvertion)GetTypeConvertion((TypeCde)data.DataReader.GetInt32(i - 1));
										break;
									case 1:
										mvt.TypeEntete = (TypeConvertion)GetTypeConvertion((TypeMvt)data.DataReader.GetInt32(i - 1));
										break;
									case 2:
										break;
								}
							}
							else
							{
								mvt.TypeEntete = TypeConvertion.AjustementTransfert;
							}
							mvt.TagFournisseur = null;
							// Column 6 only tests whether a supplier exists. The tag is read from
							// column 7, and a blank tag falls back to one computed from the
							// supplier number at i - 2, which is column 6.
							if (!data.DataReader.IsDBNull(i++))
							{
								mvt.TagFournisseur = data.DataReader.GetString(i++);

								if (mvt.TagFournisseur == null || mvt.TagFournisseur == "")
								{
									mvt.TagFournisseur = MetaCentral.GetTag(data.DataReader.GetInt64(i - 2), ContexteMetier.IOLicence.LicenceID);
								}
							}
							else
							{
								i++;
							}

							// The collection tag falls back the same way, to a tag computed from
							// no_collection.
							no_collection = data.DataReader.GetInt64(i++);
							mvt.TagCollection = data.DataReader.GetString(i++);
							if (mvt.TagCollection == null || mvt.TagCollection == "")
							{
								mvt.TagCollection = MetaCentral.GetTag(no_collection, ContexteMetier.IOLicence.LicenceID);
							}
							mvt.Annulation = data.DataReader.GetBoolean(i++);

							// Only AjustementTransfert reads column 11 as a movement number; the
							// other types read it as the label text that is searched for "annul"
							// below.
							if (mvt.TypeEntete == TypeConvertion.AjustementTransfert)
							{
								infoannulation = "";
								if (!data.DataReader.IsDBNull(i++))
								{
									nomvtannulation = data.DataReader.GetInt64(i - 1);
								}
								else
								{
									nomvtannulation = null;
								}
							}
							else
							{

								infoannulation = data.DataReader.GetString(i++);
							}

							mvt.TagMvt = data.DataReader.GetString(i++);
							// TagMeta is computed from the row's keytlr, because the selection
							// query requires the stored tagmeta to be empty.
							mvt.TagMeta = MetaCentral.GetTagKeyTlr(mvt.Keytlr, ContexteMetier.IOLicence.LicenceID);
							mvt.Libelle = data.DataReader.GetString(i++);
						});

						// A linked cancelled shop movement takes precedence over parsing the
						// label.
						if (nomvtannulation.HasValue)
						{
							ContexteMetier.SQLReader($@"SELECT tagmeta, keytlr FROM mvtmagasin WHERE no_mvtmagasin = {nomvtannulation}", data =>
							{
								mvt.TagAnnulation = data.DataReader.GetString(0);
								if (mvt.TagAnnulation == null || mvt.TagAnnulation == "")
								{
									mvt.TagAnnulation = MetaCentral.GetTagKeyTlr(data.DataReader.GetInt64(1), ContexteMetier.IOLicence.LicenceID);
								}
							});
						}
						else if (infoannulation != null && infoannulation.ToLower().IndexOf("annul") >= 0)
						{
							// The label is expected as "<text>: <numero>-<souche>". For example,
							// "Annulation : 12-3" gives numero 12 and souche 3, so Code_Ent = 12 +
							// (3 << 14) = 49164, searched in the same table and collection. Any
							// other shape is silently ignored.
							var lst = infoannulation.Split(':');
							if (lst.Length == 2)
							{
								lst = lst[1].Trim().Split('-');
								if (lst.Length == 2 && long.TryParse(lst[0], out long numero) && long.TryParse(lst[1], out long souche))
								{
									long Code_Ent = numero + (souche << 14);
									ContexteMetier.SQLReader($@"SELECT tagmeta, keytlr FROM {entity} WHERE no_collection = {no_collection} and code_ent = {Code_Ent}", data =>
									{
										mvt.TagAnnulation = data.DataReader.GetString(0);
										if (mvt.TagAnnulation == null || mvt.TagAnnulation == "")
										{
											mvt.TagAnnulation = MetaCentral.GetTagKeyTlr(data.DataReader.GetInt64(1), ContexteMetier.IOLicence.LicenceID);
										}
									});
								}
							}
						}

						// Keytlr stays 0 when the header query returned no row.
						if (mvt.Keytlr == 0)
						{
							return null;
						}

						// Cancellations return before lines are read, so ImportationMouvement
						// processes the cancellation and then stops on empty Details.
						if (MetaCentral.TagExiste(mvt.TagAnnulation) || mvt.Annulation)
						{
							return mvt;
						}

						ContexteMetier.SQLReader(sqldetail, data =>
						{
							int i = 0;
							// The LEFT JOINs can yield a row with a null barcode, for example a
							// header with no lines; such rows add nothing.
							if (data.DataReader.IsDBNull(i)) return;
							var det = new Detail();
							det.Code = data.DataReader.GetString(i++).Trim();
							det.Qte = data.DataReader.GetInt32(i++);
							det.PCF = data.DataReader.GetDecimal(i++);
							det.PA = data.DataReader.GetDecimal(i++);
							det.PV = data.DataReader.GetDecimal(i++);
							if (!data.DataReader.IsDBNull(i++))
							{
								det.Date_Pre = data.DataReader.GetDateTime(i - 1);
							}
							// Zero quantities are dropped, for example an order line whose qt_cde
							// equals qt_ann.
							if (det.Qte != 0)
							{
								mvt.Details.Add(det);
							}
						});
						return mvt;
					}

					return null;
				}
				finally
				{
					Semaphore.Release();
				}
			}


			/// <summary>
			/// With Meta true, ChangePrix documents are skipped entirely, and several header types
			/// import no prices.
			/// </summary>
			public static void ImportationMouvement(ContexteMetier ContexteMetier, Mouvement Mouvement, bool Meta = true)
			{
				try
				{
					Semaphore.Wait();


					switch (Mouvement.TypeEntete)
					{
						case TypeConvertion.ChangePrix:
							if (Meta) return;
							break;
					}

					// The suffix forms the table names entcde and entmvt for the duplicate check,
					// and it is passed on to Annulation.
					string entity = "";

					switch (Mouvement.Type)
					{
						case 0:
							entity = "cde";
							break;
						default:
							entity = "mvt";
							break;
					}

					// If the cancelled document is found, it is cancelled, recording TagMeta, and
					// processing continues. If it is not found, or if Annulation is set without a
					// resolvable tag, a warning is logged and nothing is imported.
					if (MetaCentral.TagExiste(Mouvement.TagAnnulation))
					{
						long? no_annulation = null;
						switch (Mouvement.Type)
						{
							case 0:
								no_annulation = MetaCentral.GetNoInterneKeytlr(ContexteMetier, Mouvement.TagAnnulation, "entcde");
								break;
							default:
								no_annulation = MetaCentral.GetNoInterneKeytlr(ContexteMetier, Mouvement.TagAnnulation, "entmvt");
								break;
						}

						if (no_annulation.HasValue)
						{
							ContexteMetier.Logs.Info("Annulation de {0}", Mouvement.TagAnnulation);
							MetierEntrer.Annulation(ContexteMetier, entity, no_annulation, null, null, Mouvement.TagMeta);
						}
						else
						{
							ContexteMetier.Logs.Warning("Annulation de {0} non trouvé", Mouvement.TagAnnulation);
							return;
						}
					}
					else if (Mouvement.Annulation)
					{
						ContexteMetier.Logs.Warning("Annulation de {0} non trouvé", Mouvement.TagAnnulation);
						return;
					}

					// Nothing is created for a document with no lines, which includes
					// cancellations built by GetMouvement.
					if (Mouvement.Details.Count == 0) return;

					// A TagMeta that already maps to an existing header counts as already
					// imported, so importing the same document again only logs a warning.
					if (MetaCentral.TagExiste(Mouvement.TagMeta))
					{
						long? no_ent = MetaCentral.GetNoInterneKeytlr(ContexteMetier, Mouvement.TagMeta, $"ent{entity}");
						if (no_ent.HasValue)
						{
							ContexteMetier.Logs.Warning("Le mouvement existe déja : {0}", Mouvement.TagMeta);
							return;
						}
					}

					// A missing shop or a missing date throws ArgumentException, whereas other
					// missing references only log and return.
					long? no_magasin = (long?)ContexteMetier.SQLReader($"SELECT no_magasin FROM magasin WHERE code_magasin = '{Mouvement.CodeMagasin}'");
					if (!no_magasin.HasValue)
					{
						ContexteMetier.Logs.Warning("Impossible de trouver le code magasin : {0}", Mouvement.CodeMagasin);
						throw new ArgumentException("Code magasin");
					}

					if (!Mouvement.DateMouvement.HasValue)
					{
						ContexteMetier.Logs.Warning("Acune date de définit : {0}", Mouvement.TagMeta);
						throw new ArgumentException("Date entête");
					}

					// The supplier may stay null. A missing collection falls back to the one with
					// the earliest date_debut.
					long? no_fournisseur = MetaCentral.GetNoInterne(ContexteMetier, Mouvement.TagFournisseur, "fournisseur", "Impossible de trouver le fournisseur : {0}");
					long? no_collection = MetaCentral.GetNoInterne(ContexteMetier, Mouvement.TagCollection, "collection", "Impossible de trouver le collection : {0}, le mouvement sera importé dans la première des collections en date de début");
					if (!no_collection.HasValue)
					{
						no_collection = (long?)ContexteMetier.SQLReader("SELECT no_collection  FROM collection ORDER BY date_debut asc limit 1");
						if (!no_collection.HasValue)
						{
							ContexteMetier.Logs.Warning("Impossible de trouver un collection");
							return;
						}
					}

					MetierEntrer metierentrer = null;

					// metierentrer stays null only for a type 1 movement whose linked order is
					// found. no_ent_cde then routes it to the reception-against-order branch
					// below.
					long? no_ent_cde = null;

					switch (Mouvement.Type)
					{
						case 0:
							metierentrer = MetierEntrer.CreateCommand(ContexteMetier);
							if (Mouvement.TagLien != null && Mouvement.TagLien != "")
							{
								metierentrer.SetNoEntcdeLienMeta(ContexteMetier, Mouvement.TagLien);
							}
							break;
						case 1:
							if (Mouvement.TagLien == null || Mouvement.TagLien.Trim() == "")
							{
								metierentrer = MetierEntrer.CreateReception(ContexteMetier);
							}
							else
							{
								no_ent_cde = MetaCentral.GetNoInterneKeytlr(ContexteMetier, Mouvement.TagLien, "entcde",
									"Impossible de trouver la commande : {0}");
								if (!no_ent_cde.HasValue)
								{
									metierentrer = MetierEntrer.CreateReception(ContexteMetier);
								}
							}
							break;
						case 2:
							metierentrer = MetierEntrer.CreateReception(ContexteMetier);
							break;
					}
					// Details are grouped by critmod, then by planned date. In SauveReception each
					// critmod and date pair becomes one line.
					Dictionary<long?, Dictionary<DateTime?, List<Detail>>> dicCritmod = new Dictionary<long?, Dictionary<DateTime?, List<Detail>>>();
					foreach (Detail det in Mouvement.Details)
					{
						// Leading zeros are stripped and quotes doubled before the lookup, so
						// "00123" is searched as "123". Unknown barcodes are logged and skipped.
						long? no_critmod = (long?)ContexteMetier.SQLReader($"SELECT no_critmod FROM critcode LEFT JOIN code USING(no_code) WHERE code = '{det.Code.Trim().TrimStart('0').Replace("'", "''")}' and type = 1");
						if (!no_critmod.HasValue)
						{
							ContexteMetier.Logs.Warning("Impossible de trouver le code barres : {0}", det.Code);
							continue;
						}

						// A missing date becomes DateTime.MinValue so it can serve as a key.
						// SauveReception leaves DatePrev unset for that value.
						if (!det.Date_Pre.HasValue) det.Date_Pre = DateTime.MinValue;

						if (!dicCritmod.ContainsKey(no_critmod))
						{
							dicCritmod.Add(no_critmod, new Dictionary<DateTime?, List<Detail>>());
						}
						if (!dicCritmod[no_critmod].ContainsKey(det.Date_Pre))
						{
							dicCritmod[no_critmod].Add(det.Date_Pre, new List<Detail>());
						}
						dicCritmod[no_critmod][det.Date_Pre].Add(det);
					}

					// If every barcode was unknown, nothing is written.
					if (dicCritmod.Count == 0)
					{
						return;
					}

					if (metierentrer != null)
					{
						SauveReception(ContexteMetier, metierentrer, dicCritmod, Mouvement, no_fournisseur, no_collection, no_magasin, Meta);
					}
					else
					{
						ContexteMetier.Logs.Info("Réception {0} sur commande  {1}", Mouvement.TagMeta, Mouvement.TagLien);
						{
							// The linked order is loaded, and every header field is set before the
							// lines are added.
							MetierRecCde metierreccde = new MetierRecCde();
							metierreccde.AddEntCde(ContexteMetier, no_ent_cde);
							if (no_fournisseur.HasValue)
							{
								metierreccde.SetFournisseurDefaut(no_fournisseur.Value);
							}
							metierreccde.SetMagasinReception((long)no_magasin);
							metierreccde.SetAllDateEnt(Mouvement.DateMouvement.Value);
							metierreccde.SetAllFlagType(TypeMvt.Reception);
							metierreccde.SetAllNoCollection((long)no_collection);
							metierreccde.SetAllTagMeta(Mouvement.TagMeta);
							metierreccde.SetAllTag(Mouvement.TagMvt);
							metierreccde.SetAllLibelle(Mouvement.Libelle);
							foreach (var dic in dicCritmod)
							{
								foreach (var dicdate in dic.Value)
								{
									foreach (var det in dicdate.Value)
									{
										// This lookup uses the code as is, without stripping
										// leading zeros, and details with no match are skipped
										// without a log.
										long? no_libtaille = (long?)ContexteMetier.SQLReader($"SELECT no_libtaille FROM critcode LEFT JOIN code USING(no_code) WHERE code = '{det.Code.Replace("'", "''")}' and type = 1");
										if (!no_libtaille.HasValue)
										{
											continue;
										}

										decimal? pcf = null;
										decimal? pa = null;
										decimal? pv = null;

										// With Meta true, the order, reception and price-change
										// types get no prices. Returns and adjustments never get
										// prices, and any other type always does.
										switch (Mouvement.TypeEntete)
										{
											case TypeConvertion.CdeSaison:
											case TypeConvertion.CdeReassort:
											case TypeConvertion.Reception:
											case TypeConvertion.CdeReception:
											case TypeConvertion.ChangePrix:
											case TypeConvertion.CdePartiel:
												if (Meta) break;
												if (det.PCF.HasValue)
												{
													pcf = det.PCF.Value;
												}
												if (det.PA.HasValue)
												{
													pa = det.PA.Value;
												}
												if (det.PV.HasValue)
												{
													pv = det.PV.Value;
												}
												break;
											case TypeConvertion.Retournisseur:
											case TypeConvertion.AI:
											case TypeConvertion.Ajustement:
											case TypeConvertion.AjustementTransfert:
												break;
											default:
												if (det.PCF.HasValue)
												{
													pcf = det.PCF.Value;
												}
												if (det.PA.HasValue)
												{
													pa = det.PA.Value;
												}
												if (det.PV.HasValue)
												{
													pv = det.PV.Value;
												}
												break;
										}

										// dic.Key is non-null here, because only successful
										// critmod lookups were grouped.
										metierreccde.Add((long)dic.Key, (long)no_libtaille, det.Qte.Value, no_magasin, pcf, pa, pv);
									}
								}
							}
							// The document is saved first and closed afterwards.
							metierreccde.Sauvegarde(ContexteMetier);
							metierreccde.Cloture(ContexteMetier);
						}
					}
				}
				finally
				{
					Semaphore.Release();
				}
			}

			/// <summary>
			/// Writes a new order or reception through metierentrer. Runs inside the caller's
			/// Semaphore and takes no lock of its own.
			/// </summary>
			static void SauveReception(ContexteMetier ContexteMetier, MetierEntrer metierentrer, Dictionary<long?, Dictionary<DateTime?, List<Detail>>> dicCritmod, Mouvement Mouvement, long? no_fournisseur, long? no_collection, long? no_magasin, bool Meta)
			{
				if (metierentrer != null)
				{
					// Cloture is attached to the transaction's EvCloture event instead of being
					// called directly, so it runs when the transaction raises that event.
					ContexteMetier.Transaction(true, false).EvCloture += (sender, e) =>
					{
						metierentrer.Cloture(ContexteMetier);
					};

					try
					{
						metierentrer.SetAllDateEnt((DateTime)Mouvement.DateMouvement);
						metierentrer.SetAllTagMeta(Mouvement.TagMeta);
						metierentrer.SetAllTag(Mouvement.TagMvt);
						// For type 1, CdeReception is rewritten to Reception on the caller's
						// Mouvement before the flag type is taken.
						switch (Mouvement.Type)
						{
							case 0:
								metierentrer.SetAllFlagType(GetTypeCommande(Mouvement.TypeEntete));
								break;
							case 1:
								if (Mouvement.TypeEntete == TypeConvertion.CdeReception) Mouvement.TypeEntete = TypeConvertion.Reception;
								metierentrer.SetAllFlagType(GetTypeMouvement(Mouvement.TypeEntete));
								break;
							case 2:
								metierentrer.SetAllFlagType(GetTypeMouvement(Mouvement.TypeEntete));
								break;
						}
						metierentrer.SetAllNoFournisseur(no_fournisseur);
						metierentrer.SetAllNoCollection((long)no_collection);
						metierentrer.SetAllTagMeta(Mouvement.TagMeta);
						metierentrer.SetAllLibelle(Mouvement.Libelle);

						// The header is saved before any line is added, and each date group is
						// saved after its details.
						metierentrer.AddEntete((long)no_magasin);
						ContexteMetier.Logs.Info("Importation du mouvement : {0}", Mouvement.TagMeta);
						metierentrer.Sauvegarde(ContexteMetier, false);

						foreach (var dic in dicCritmod)
						{
							foreach (var dicdate in dic.Value)
							{
								// A group's details are added only when AddLigne returns exactly
								// one line for the critmod; otherwise they are dropped, but
								// Sauvegarde still runs.
								var lignes = metierentrer.AddLigne(ContexteMetier, null, dic.Key, null);
								if (lignes.Count == 1)
								{
									if (dicdate.Key != DateTime.MinValue)
									{
										lignes[0].DatePrev = dicdate.Key;
									}
									foreach (var det in dicdate.Value)
									{
										// The detail is created with quantity 1, which is then
										// replaced by Qte when present.
										var detailentree = lignes[0].AddDetail(ContexteMetier, det.Code, null, null, null, 1);
										if (det.Qte.HasValue)
										{
											detailentree.Qte = det.Qte.Value;
										}
										// This follows the same price rule as the
										// reception-against-order path, except that Ajustement is
										// not listed here. It therefore falls to default and keeps
										// its prices.
										switch (Mouvement.TypeEntete)
										{
											case TypeConvertion.CdeSaison:
											case TypeConvertion.CdeReassort:
											case TypeConvertion.Reception:
											case TypeConvertion.CdeReception:
											case TypeConvertion.ChangePrix:
											case TypeConvertion.CdePartiel:
												if (Meta) break;

												if (det.PCF.HasValue)
												{
													detailentree.PCF = det.PCF.Value;
												}
												if (det.PA.HasValue)
												{
													detailentree.PA = det.PA.Value;
												}
												if (det.PV.HasValue)
												{
													detailentree.PV = det.PV.Value;
												}
												break;
											case TypeConvertion.Retournisseur:
											case TypeConvertion.AI:
											case TypeConvertion.AjustementTransfert:
												break;
											default:
												if (det.PCF.HasValue)
												{
													detailentree.PCF = det.PCF.Value;
												}
												if (det.PA.HasValue)
												{
													detailentree.PA = det.PA.Value;
												}
												if (det.PV.HasValue)
												{
													detailentree.PV = det.PV.Value;
												}
												break;
										}
									}
								}
								metierentrer.Sauvegarde(ContexteMetier, true);
							}
						}

						// A CancelException rolls back and is swallowed, so the caller sees a
						// normal return. Any other exception rolls back and is rethrown.
						ContexteMetier.Commit();
					}
					catch (CancelException)
					{
						ContexteMetier.RollBack();
					}
					catch
					{
						ContexteMetier.RollBack();
						throw;
					}
				}
			}
		}
	}
}
