/*
 * Registers the settings this plugin contributes, applies two of them to the replication link, and
 * answers the "journal" message action by opening the log viewer. SetParamsList builds a tree of
 * categories from a parent name and a child name, with an empty parent at the root, then hangs
 * parameters with their default values under them. ApplyParams reads back the stored values and
 * pushes two of them into SGBDM. The plugin exposes no entries of its own.
 */
using PlugIns;
using System.Windows.Forms;

using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using utilitaires;
using LoadResources;

namespace LienSGBDM
{
	public class PlugInfosUtils : Plugin
	{
		/// <summary>
		/// Each category is added before any parameter or subcategory that names it as its parent.
		/// </summary>
		public override void SetParamsList(ParamsSet Params)
		{
			base.SetParamsList(Params);
			// The empty first argument puts System at the root. Replication, Network and Logs hang
			// under System, and RepConnect and RepConnectAuto hang under Replication.
			Params.AddCategory(new ParamCategory("", "System", LoadPack.Translate("Paramétrage"), "paramSysteme"));
			Params.AddCategory(new ParamCategory("System", "Replication", LoadPack.Translate("Service de réplication"), ""));
			Params.AddCategory(new ParamCategory("System", "Network", LoadPack.Translate("Options réseau"), ""));
			Params.AddCategory(new ParamCategory("Replication", "RepConnect", 1000, LoadPack.Translate("Réplicateur usuel"), ""));
			Params.AddParam(new Param("Replication", "IdleMaxTime", LoadPack.Translate("Temps maximum d'inactivité"), ParamType.Integer, 20, ParamLocation.Here, LoadPack.Translate("Définit le temps d'inactivité maximum en minutes au bout duquel le profil est déconnecté pour des raisons de sécurité. 0 = désactivé.")));
			Params.AddParam(new Param("Network", "ParamsProxy", LoadPack.Translate("Mandataire, si existant"), ParamType.String, "", ParamLocation.Bellow, LoadPack.Translate("URL complète du mandataire, si votre réseau en est pourvu et que vous ne pouvez pas le contourner")));
			Params.AddParam(new Param("RepConnect", "ParamsRepLinkHost", LoadPack.Translate("Adresse ou nom d'hôte"), ParamType.String, "localhost", ParamLocation.Bellow, LoadPack.Translate("Indiquez ici l'adresse IP ou le nom de la machine qui héberge votre service de réplication")));
			Params.AddParam(new Param("RepConnect", "ParamsRepLinkPort", LoadPack.Translate("Port du service"), ParamType.String, "3000", ParamLocation.Bellow, LoadPack.Translate("Indiquez ici le port du service sur la machine distante")));
			Params.AddParam(new Param("RepConnect", "ParamsRepLinkActivateZip", LoadPack.Translate("Activer le support de compression"), ParamType.Boolean, false, ParamLocation.Bellow, LoadPack.Translate("En cochant cette case, le terminal d'accès dialoguera avec votre service de réplication en mode compressé")));
			Params.AddParam(new Param("Replication", "ParamsRepAutoReconnect", LoadPack.Translate("Reconnexion automatique"), ParamType.Boolean, false, ParamLocation.Bellow, LoadPack.Translate("Cochez cette case si vous désirez que lors d'une déconnexion, le logiciel vous propose de vous reconnecter...")));
			Params.AddParam(new Param("Replication", "ParamsRepAutoReconnectAskPassword", LoadPack.Translate("Reconnexion automatique : demander le mot de passe"), ParamType.Boolean, true, ParamLocation.Bellow, LoadPack.Translate("Cochez cette case si vous désirez que lors d'une reconnexion automatique, le logiciel vous demande le mot de passe...")));
			// Makes the ask-password option depend on ParamsRepAutoReconnect being true.
			Params.AddDependency(new ParamDependency("ParamsRepAutoReconnectAskPassword", "ParamsRepAutoReconnect", true));
			Params.AddCategory(new ParamCategory("Replication", "RepConnectAuto", LoadPack.Translate("Connexion automatique"), ""));
			Params.AddParam(new Param("RepConnectAuto", "ParamsAutoConnect", 1000, LoadPack.Translate("Se connecter automatiquement"), ParamType.Boolean, false, ParamLocation.Bellow, LoadPack.Translate("Cochez cette case pour se connecter automatiquement au démarrage du logiciel")));
			Params.AddParam(new Param("RepConnectAuto", "ParamsAutoConnectProfil", 1001, LoadPack.Translate("Nom du profil"), ParamType.String, "", ParamLocation.Bellow, LoadPack.Translate("Spécifiez le nom d'utilisateur à utiliser pour la connexion")));
			Params.AddParam(new Param("RepConnectAuto", "ParamsAutoConnectPassword", 1002, LoadPack.Translate("Mot de passe"), ParamType.Password, "", ParamLocation.Bellow, LoadPack.Translate("Mot de passe associé à l'utilisateur")));
            // Defaults to 4 links; ApplyParams copies this value into
            // SGBDM.ListeConnexions.MaxConcurrentConnect.
            Params.AddParam(new Param("Replication", "ParamsRepSQLLinks", 1003, LoadPack.Translate("Nombre de liens SQL"), ParamType.Integer, 4, ParamLocation.Bellow, LoadPack.Translate("Plus ce nombre est grand (par exemple 5), et plus l'utilisation du programme sera fluide. Demandez à votre administrateur réseau en cas de doute.")));
			// The profile name and the password both depend on ParamsAutoConnect being true.
			Params.AddDependency(new ParamDependency("ParamsAutoConnectProfil", "ParamsAutoConnect", true));
			Params.AddDependency(new ParamDependency("ParamsAutoConnectPassword", "ParamsAutoConnect", true));
			Params.AddCategory(new ParamCategory("System", "Logs", LoadPack.Translate("Journaux"), ""));
			Params.AddParam(new Param("Logs", "ParamsVegaLogsDebug", LoadPack.Translate("Mode débogage"), ParamType.Boolean, false, ParamLocation.Bellow, LoadPack.Translate("Cochez cette case pour journaliser aussi les messages de débogage")));
			Params.AddParam(new Param("Logs", "ParamsVegaLogsIntoDisk", LoadPack.Translate("Enregistrer les journaux sur le disque"), ParamType.Boolean, false, ParamLocation.Bellow, LoadPack.Translate("Cochez cette case pour écrire les journaux dans le répertoire indiqué")));
			Params.AddParam(new Param("Logs", "ParamsVegaLogsDiskFilename", LoadPack.Translate("Répertoire des journaux"), ParamType.String, "", ParamLocation.Bellow, LoadPack.Translate("Répertoire où sont écrits les journaux ; vide : le répertoire logs du répertoire courant")));
			Params.AddParam(new Param("Logs", "ParamsVegaLogsIntoWindows", LoadPack.Translate("Journaux dans le système"), ParamType.Boolean, false, ParamLocation.Bellow, LoadPack.Translate("Cochez cette case pour envoyer aussi les journaux au journal du système")));
		}

		public override void ApplyParams(IParamsValues ParamsValues)
		{
			// The base class applies its own values first.
			base.ApplyParams(ParamsValues);
			// The value is inverted: asking for the password on reconnect means the replicator
			// does not store it, so the default of true gives StorePassword false.
			SGBDM.Replicateur.StorePassword = !ParamsValues.GetBool("ParamsRepAutoReconnectAskPassword");
			// Caps concurrent SQL connections at the ParamsRepSQLLinks value, which is 4 by
			// default.
			SGBDM.ListeConnexions.MaxConcurrentConnect = ParamsValues.GetInt32("ParamsRepSQLLinks");
		}

		protected override string GetName()
		{
			return "Utilitaires";
		}

		protected override PluginEntry[] GetEntries()
		{
			// Returns an empty array: this plugin adds no entries, only settings and the message
			// action below.
			return new PluginEntry[0];
		}

		public override bool MsgActionProcess(object msgWindow, string[] args, MsgActionEndCallback endCallback)
		{
			// The base class handles the action first; only actions it does not handle reach the
			// switch.
			if (base.MsgActionProcess(msgWindow, args, endCallback)) {
				return true;
			}
			Form win = msgWindow as Form;

			MsgActionEndCallbackArgs evArgs = new MsgActionEndCallbackArgs(false);
			if (args.Length != 0) {
				switch (args[0]) {
					case "journal":
						{
							// args[1] carries the ULogInfo as UTF-8 XML encoded in base64url.
							ULogInfo objLog = SerializableXml<TemplateObjet.API.ULogInfo>.LoadFromXML(System.Text.Encoding.UTF8.GetString(args[1].FromBase64UrlString()));
							// Shows the whole process log when the record has no CtxID, and opens
							// the viewer without asking first and without closing the window.
							Journal.ViewJournal(objLog, win, false, objLog.CtxID == null, false);
							return true;
						}
				}
			}
			// Unknown actions and an empty argument list return false.
			return false;
		}
	}
}
