/*
 * Connects this client to a replication service and sets up everything that follows a login. The
 * constructor loads plugins from the program's directory, seeds user parameters and subscribes to
 * the AfterLogin event of the shared SGBDM.Replicateur. Connect fills in or defaults the host,
 * port and credentials, then runs _SureConnect inside a progress Traitment, which retries after
 * certificate, register-binding and maintenance errors. After login, the AfterLogin handler
 * reloads parameters for the user's store and profile, replaces the comfort settings, applies
 * plugin options on the UI thread and starts log forwarding. Failures are reported through message
 * boxes, logs and the EvEchecConnection event.
 */
namespace ExeDirect
{
    using DesignProgress;
    using LienSGBDM;
    using logger;
    using piu_Systeme.Parametre;
    using RepClient;
    using System;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Holds the parent form used for dialogs and UI-thread marshalling, and raises three events: a
    /// failure event, a connection event delivered on the UI thread, and a connection event raised
    /// on the thread that ran the login handler.
    /// </summary>
    public class Connexion
    {
        private Form _Parent;
        public event EventHandler EvEchecConnection;
        public event EventHandler EvConnection;
        public event EventHandler EvConnectionThread;
        private bool _LogsIntoWin;
        private PlugIns.PluginManager PlugInManager;
    
        /// <summary>
        /// The parent form becomes the window manager's main window and the owner of every dialog
        /// and Invoke call made by this instance.
        /// </summary>
        public Connexion(Form Parent)
        {
            this.PlugInManager = PlugIns.PluginManager.DefaultManager;
            this._Parent = Parent;
            global::AvForm.WindowsManager.Manager.SetMainWindow(Parent);
            try
            {
                string strPath = global::System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", "").Replace('/', global::System.IO.Path.DirectorySeparatorChar));
                if (global::System.Environment.OSVersion.Platform == System.PlatformID.Unix)
                    strPath = "/" + strPath;
                // Executables and libraries in that directory are scanned separately, each with
                // its own boolean flags.
                this.PlugInManager.LookForPlugins(strPath, "*.exe", true, new PlugIns.PluginManager.LoadedPluginEventHandler(this.LoadedPluginChange), false, new string[] { });
                this.PlugInManager.LookForPlugins(strPath, "*.dll", false, new PlugIns.PluginManager.LoadedPluginEventHandler(this.LoadedPluginChange), false, new string[] { });
                this.LoadedPluginChange(this.PlugInManager, "");
                this.PlugInManager.SetParamsList(Parametre.Params.Set);
                // Before any login only user-location parameters are available, so the current
                // user's Params are built from that location alone; _LoadParams replaces them
                // after login.
                Parametre.CurrentUser.Params = MetierParametre.CreateFromMagasinProfil(true, null, Parametre.Params.Set, new MetierParametre.ParamLocationParam(new TemplateObjet.ParamsControl.ParamLocation[] { TemplateObjet.ParamsControl.ParamLocation.User }), string.Empty, string.Empty);
            }
            catch (global::System.Exception e)
            {
                // Startup errors are shown but not rethrown, so the constructor still completes
                // and subscribes to AfterLogin.
                global::System.Windows.Forms.MessageBox.Show(LoadResources.LoadPack.Translate("Erreur au démarrage du programme : ") + e.Message, LoadResources.LoadPack.Translate("Erreur"), global::System.Windows.Forms.MessageBoxButtons.OK);
            }
            // Runs after the replicator authenticates and receives the replicator and user
            // information. Any exception inside is logged as critical and closes the replicator,
            // so a half-configured session is not kept open.
            SGBDM.Replicateur.AfterLogin += delegate(global::TemplateObjet.ProgressTraitment Traitment, global::RepClient.RepStream Replicateur, global::RepClient.RepMessaging.RepConnectedUser Infos)
            {
                try
                {
                    // Parameters must be reloaded first, because the comfort settings, plugin
                    // options and logging settings below all read them.
                    this._LoadParams(Traitment, Replicateur);
                    try
                    {
                        // The previous user's comfort settings are written to the local machine
                        // before they are replaced; a failure here only logs a warning.
                        if (Parametre.CurrentUser.ConfortParams != null)
                            Parametre.CurrentUser.ConfortParams.SauveXml();
                    }
                    catch (global::System.Exception e)
                    {
                        ULog.AppLog.Warning(e, "Erreur à la sauvegarde des paramètres de confort sur la machine locale !");
                    }
                    try
                    {
                        // Comfort settings are keyed by user name, e.g. user "dupont" gets
                        // "netuser-dupont". A failure here is rethrown and ends in the critical
                        // handler below.
                        Parametre.CurrentUser.ConfortParams = new TemplateObjet.UtilisateurParam("netuser-" + Replicateur.CurrentUser.Name);
                    }
                    catch (global::System.Exception ex)
                    {
                        throw new global::System.Exception(LoadResources.LoadPack.Translate("Erreur à la création des paramètres de confort sur la machine locale !"), ex);
                    }
                    // This event is raised on the thread running this handler, with the parent
                    // form as sender, unlike EvConnection, which is queued to the UI thread.
                    if (this.EvConnectionThread != null)
                        this.EvConnectionThread(Parent, global::System.EventArgs.Empty);
                    // BeginInvoke queues the work on the form's UI thread without waiting for it,
                    // so plugin options and EvConnection run after this handler continues.
                    this._Parent.BeginInvoke(new ThreadStart(this._ApplyOptions));
                    if (this.EvConnection != null)
                        this._Parent.BeginInvoke(new ThreadStart(this.OnEvConnection));
                    Replicateur.StartLogsPipeline();
                    // Both the completion and the error callbacks rebuild the logging layer from
                    // the freshly loaded parameters. The error callback also raises
                    // EvEchecConnection and returns true.
                    SGBDM.Action(Parent, delegate(ContexteFrontEnd c)
                    {
                    }
                    , delegate(DesignProgress.Traitment t)
                    {
                        this.UpdateLogsLayer();
                    }
                    , delegate(DesignProgress.Traitment t, Exception Error)
                    {
                        this.UpdateLogsLayer();
                        ULog.AppLog.Warning(Error);
                        if (this.EvEchecConnection != null)
                            this.EvEchecConnection(this, EventArgs.Empty);
                        return true;
                    }
                    , string.Empty);
                }
                catch (global::System.Exception e)
                {
                    ULog.AppLog.Critical(e);
                    SGBDM.Replicateur.Close();
                }
            }
            ;
        }

        /// <summary>
        /// Reconfigures application logging from the current user's parameters: debug mode,
        /// forwarding to the replicator, and an optional disk file.
        /// </summary>
        public void UpdateLogsLayer()
        {
            ULog.AppLog.LogSystem.DebugMode = Parametre.CurrentUser.Params.GetBool("ParamsVegaLogsDebug");
            string diskFilename = Parametre.CurrentUser.Params.GetString("ParamsVegaLogsDiskFilename");
            // An empty or missing file name falls back to a "logs" path in the current directory,
            // e.g. "C:\Work" + separator + "logs".
            if (diskFilename == "" || diskFilename == null)
                diskFilename = global::System.Environment.CurrentDirectory + global::System.IO.Path.DirectorySeparatorChar + "logs";
            this._LogsIntoWin = Parametre.CurrentUser.Params.GetBool("ParamsVegaLogsIntoWindows");
            ULog.AppLog.LogSystem.LogsCallback = new ULogSystem.ULogCallbackHandler(this._LogsCallback);
            try
            {
                // When disk logging is off, Init receives null instead of a file name. A failure
                // to open the file is logged as an error and does not stop the caller.
                ULog.AppLog.LogSystem.Init(Parametre.CurrentUser.Params.GetBool("ParamsVegaLogsIntoDisk") ? diskFilename : null, LogLevel.Info);
            }
            catch (global::System.Exception ep)
            {
                ULog.AppLog.Error(ep, "Erreur à l'enregistrement des journaux sur {0}", diskFilename);
            }
        }
        /// <summary>
        /// Queues only lines at Service level, or lines whose log is marked to propagate, to the
        /// replicator in encoded form; all other lines stay local.
        /// </summary>
        private void _LogsCallback(LogLine logLine)
        {
            if(logLine.Level == LogLevel.Service || logLine.Log.Propagate)
                SGBDM.Replicateur.QueueLogs(logLine.LogLineEncoded);
        }
        /// <summary>
        /// Closes the open database connections first, then the shared replicator.
        /// </summary>
        public void Close()
        {
            SGBDM.ListeConnexions.CloseConnections(new TemplateObjet.ProgressTraitment((ULog)null));
            SGBDM.Replicateur.Close();
        }
        /// <summary>
        /// Asks for credentials in a modal dialog. Cancelling raises the failure event; otherwise
        /// the entered port is parsed and the four-argument overload is called.
        /// </summary>
        public void Connect()
        {
            PConnexion p = new PConnexion();
            p.ShowDialog(this._Parent);
            if (p.DialogResult == DialogResult.OK)
            {
                int port = 0;
                try
                {
                    // An empty port leaves 0, which the overload below replaces with the
                    // configured port. ToUInt16 rejects text that is not a number and values above
                    // 65535, e.g. "70000"; in that case a message is shown and the failure event
                    // is raised.
                    if (p.Port != "")
                        port = global::System.Convert.ToUInt16(p.Port);
                }
                catch (global::System.Exception e)
                {
                    global::System.Windows.Forms.MessageBox.Show(this._Parent, e.Message, "");
                    this.OnEvEchecConnection();
                    return;
                }
                this.Connect(p.Login, p.MotPasse, p.Adresse, port);
            }
            else if (this.EvEchecConnection != null)
                this.EvEchecConnection(this, EventArgs.Empty);
        }

        /// <summary>
        /// Empty address and port 0 fall back to the ParamsRepLinkHost and ParamsRepLinkPort
        /// parameters. The user name is lowercased before the connection is made.
        /// </summary>
        public void Connect(string Nom, string pass, string adresse, int port)
        {
            try
            {
                // Plugin options are applied before reading the link parameters; errors inside
                // _ApplyOptions are shown there and do not stop the connection.
                this._ApplyOptions();
                if (adresse == "")
                    adresse = Parametre.CurrentUser.Params.GetString("ParamsRepLinkHost");
                if (port == 0)
                    port = System.Convert.ToUInt16(Parametre.CurrentUser.Params.GetString("ParamsRepLinkPort"));
                // _Connect only starts a progress Traitment, so later connection errors go to its
                // own handler, not to the catch below.
                this._Connect(this._Parent, adresse, port, Nom.ToLower(), pass);
            }
            catch (global::System.Exception e)
            {
                // Builds the message from the whole inner-exception chain, one line per level:
                // outer "A" wrapping inner "B" gives "A\nB".
                string erreur = e.Message;
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                    erreur = erreur + "\n" + e.Message;
                }
                global::System.Windows.Forms.MessageBox.Show(this._Parent, erreur, "");
                if (this.EvEchecConnection != null)
                    this.EvEchecConnection(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Pushes the current user's parameters to all loaded plugins. Errors are shown as a
        /// message box with the inner-exception chain, and never thrown to the caller.
        /// </summary>
        private void _ApplyOptions()
        {
            try
            {
                this.PlugInManager.ApplyOptions(Parametre.CurrentUser.Params);
            }
            catch (global::System.Exception e)
            {
                string erreur = e.Message;
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                    erreur = erreur + "\n" + e.Message;
                }
                global::System.Windows.Forms.MessageBox.Show(this._Parent, erreur, "");
            }
        }
        /// <summary>
        /// Runs _SureConnect inside the login Traitment started by BeginExecute. When a user name
        /// is given, the shared replicator is opened, and its AfterLogin handler continues the
        /// setup.
        /// </summary>
        private void _Connect(Form Parent, string Hostname, int Port, string Username, string Password)
        {
            global::DesignProgress.Traitment Dp = this._GetLoginTraitment();
            Dp.TraitmentProc += delegate(Traitment Source, TemplateObjet.ProgressStats Stats)
            {
                try
                {
                    // The connector returned here is not kept; the shared SGBDM.Replicateur holds
                    // the session.
                    global::RepClient.RepStream connector = null;
                    this._SureConnect(Parent, Source, Hostname, Port, Username, Password, null, out connector);
                }
                catch (global::System.Exception ex)
                {
                    string erreur = ex.Message;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                        erreur = erreur + "\n" + ex.Message;
                    }
                    // The message box runs through Invoke on the form's UI thread and blocks until
                    // it is closed; the failure event is then queued with BeginInvoke.
                    this._Parent.Invoke(new ThreadStart(() => global::System.Windows.Forms.MessageBox.Show(this._Parent, erreur, "")));
                    if (this.EvEchecConnection != null)
                        this._Parent.BeginInvoke(new ThreadStart(this.OnEvEchecConnection));
                }
            }
            ;
            Dp.BeginExecute(Parent);
        }

        /// <summary>
        /// Builds the progress dialog with five steps, in the order the login goes through them:
        /// connection, security check, authentication, update check and profile download.
        /// </summary>
        private Traitment _GetLoginTraitment()
        {
            global::DesignProgress.Traitment Dp = new Traitment() { Title = LoadResources.LoadPack.Translate("Connexion au service...") };
            
            Dp.Stats.AddStep(new global::TemplateObjet.ProgressStep(LoadResources.LoadPack.Translate("Connexion au service de réplication"), LoadResources.LoadPack.Translate("Le programme tente de se connecter au service de réplication sélectionné. Cette opération peut être longue si l'hôte est introuvable sur le réseau."), true));
            Dp.Stats.AddStep(new global::TemplateObjet.ProgressStep(LoadResources.LoadPack.Translate("Vérification de sécurité"), LoadResources.LoadPack.Translate("Le programme est en train de tenter de s'assurer que le serveur de réplication est bien celui qu'il prétend être..."), true));
            Dp.Stats.AddStep(new global::TemplateObjet.ProgressStep(LoadResources.LoadPack.Translate("Authentification"), LoadResources.LoadPack.Translate("Connexion établie, une demande d'authentification utilisateur à ce réplicateur est en cours..."), true));
            Dp.Stats.AddStep(new global::TemplateObjet.ProgressStep(LoadResources.LoadPack.Translate("Recherche de mise à jour"), LoadResources.LoadPack.Translate("Le programme s'assure que vous utilisez une version compatible avec celle du service de réplication, et procède à la mise à jour au besoin..."), true));
            Dp.Stats.AddStep(new global::TemplateObjet.ProgressStep(LoadResources.LoadPack.Translate("Retrait des paramètres utilisateur"), LoadResources.LoadPack.Translate("Vos données de profil (thème graphique, couleurs, réglages personnalisés) sont en cours de téléchargement."), true));
            Dp.QuietTime = 10;
            return Dp;
        }
        /// <summary>
        /// Opens a connection and keeps retrying while a handled error asks for another try.
        /// Cancellation is checked before each attempt and during maintenance waits.
        /// </summary>
        private void _SureConnect(Form Parent, global::TemplateObjet.ProgressTraitment ConnectTraitment, string Hostname, int Port, string Username, string Password, global::RepClient.OpenConfig OpenConf, out RepStream Connector)
        {
            Connector = null;
            if (OpenConf == null)
                OpenConf = new global::RepClient.OpenConfig();
            // Certificate checking starts on for every call and is turned off only after the
            // certificate prompt answers 1.
            OpenConf.ignore_certificate = false;
            bool reloop = true;
            while (reloop)
            {
                ConnectTraitment.CancelCheck();
                reloop = false;
                try
                {
                    // Locking on the shared replicator makes concurrent opens of it wait for each
                    // other.
                    lock (SGBDM.Replicateur)
                    {
                        // With a user name, the shared replicator is closed, reconfigured and
                        // reopened. Without one, a separate RepStream is opened with empty
                        // credentials.
                        if (Username != "")
                        {
                            Connector = SGBDM.Replicateur;
                            Connector.Close();
                            // Compression is on only when ParamsRepLinkActivateZip is true.
                            Connector.DisableZipping = !Parametre.CurrentUser.Params.GetBool("ParamsRepLinkActivateZip");
                            Connector.Open(ConnectTraitment, Hostname, Username, Password, OpenConf, Port);
                        }
                        else
                        {
                            if (Connector != null)
                                Connector.Close();
                            Connector = new global::RepClient.RepStream();
                            Connector.DisableZipping = !Parametre.CurrentUser.Params.GetBool("ParamsRepLinkActivateZip");
                            Connector.Open(ConnectTraitment, Hostname, "", "", OpenConf, Port);
                        }
                    }
                }
                catch (global::RepClient.RepCaisseBindException)
                {
                    // A register-binding error retries. If a register number is already set, the
                    // user is asked whether to force registration; if not forced, a register
                    // number is requested.
                    reloop = true;
                    OpenConf.force_register = false;
                    if (OpenConf.no_caisse != 0)
                        OpenConf.force_register = (bool)Parent.Invoke(new Connexion.AskInConnection(this._AskForDuplicateCaisse), new object[] { Connector, new object[] { Parent } });
                    if (!OpenConf.force_register)
                    {
                        OpenConf.no_caisse = (int)Parent.Invoke(new Connexion.AskInConnection(_AskForCaisse), new object[] { Connector, new object[0] });
                        // A register number of 0 gives up. Because the exception is thrown from
                        // inside a catch clause, the other catch clauses of this try do not handle
                        // it, and it leaves the method.
                        if (OpenConf.no_caisse == 0)
                            throw new global::RepClient.RepCaisseBindException();
                    }
                }
                catch (global::logger.UEG_Exception ex)
                {
                    if (ex.UError.IdErr == 33554578)
                    {
                        // Prompt result 0 or 3 rethrows the error, 1 retries with certificate
                        // checking off, and any other value retries with the same settings.
                        int state = (int)Parent.Invoke(new Connexion.AskInConnection(_AskForCertificate), new object[] { Connector, new object[] { Connector.ServiceCertificate } });
                        if (state == 0 || state == 3)
                            throw ex;
                        if (state == 1)
                            OpenConf.ignore_certificate = true;
                        reloop = true;
                    }
                    else if (ex.UError.IdErr == 33554592 && Username != "")
                    {
                        // While the service reports this error, the current step's title and
                        // description are replaced by a waiting message, then put back after the
                        // wait.
                        string initial_title = ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Title;
                        string initial_description = ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Description;
                        ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Title = LoadResources.LoadPack.Translate("Attente service de réplication...");
                        ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Description = LoadResources.LoadPack.Translate("Le service de réplication auquel vous essayez de vous connecter est en train de réaliser une opération de maintenance. Merci de bien vouloir patienter");
                        ConnectTraitment.Stats.Invalidate();
                        // Waits 50 × 100 ms, about 5 seconds, checking for cancellation every 100
                        // ms so the user can abort during the wait.
                        for (int i = 0; i < 50; i++)
                        {
                            global::System.Threading.Thread.Sleep(100);
                            ConnectTraitment.CancelCheck();
                        }
                        reloop = true;
                        ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Title = initial_title;
                        ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Description = initial_description;
                        ConnectTraitment.Stats.Invalidate();
                    }
                    else if (ex.UError.IdErr == 33554596 && Username != "")
                    {
                        // Same wait and retry as the branch above, for another error code; both
                        // apply only when a user name was given.
                        string initial_title = ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Title;
                        string initial_description = ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Description;
                        ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Title = LoadResources.LoadPack.Translate("Attente service de réplication...");
                        ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Description = LoadResources.LoadPack.Translate("Le service de réplication auquel vous essayez de vous connecter est en train de réaliser une opération de maintenance. Merci de bien vouloir patienter");
                        ConnectTraitment.Stats.Invalidate();
                        for (int i = 0; i < 50; i++)
                        {
                            global::System.Threading.Thread.Sleep(100);
                            ConnectTraitment.CancelCheck();
                        }
                        reloop = true;
                        ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Title = initial_title;
                        ConnectTraitment.Stats[ConnectTraitment.Stats.CurrentStepIndex].Description = initial_description;
                        ConnectTraitment.Stats.Invalidate();
                    }
                    else
                        throw ex;
                }
            }
        }
        /// <summary>
        /// The signature used to marshal connection questions to the UI thread; each one receives
        /// the link and its own arguments.
        /// </summary>
        private delegate object AskInConnection(global::RepClient.RepStream Link, params object[] args);
        private void LoadedPluginChange(PlugIns.PluginManager Manager, string Filename)
        {

        }
        private object _AskForDuplicateCaisse(global::RepClient.RepStream Link, params object[] args)
        {
            return false;
        }
        private static object _AskForCaisse(global::RepClient.RepStream Link, params object[] args)
        {
            return 0;
        }
        private static object _AskForCertificate(global::RepClient.RepStream Link, params object[] args)
        {
            return 0;
        }

        /// <summary>
        /// Replaces the current user's parameters with those loaded for the service's store number
        /// and the user's profile, and turns on Drafting when the service is in isolated mode.
        /// </summary>
        private void _LoadParams(global::TemplateObjet.ProgressTraitment Traitment, global::RepClient.RepStream Replicateur)
        {
            try
            {
                global::LienSGBDM.ContexteFrontEnd Ctx = new ContexteFrontEnd(Traitment);
                // The log system is given the context's NUR before the parameters are loaded.
                Traitment.Logs.LogSystem.ChangeNUR(Ctx.NUR);
                Parametre.CurrentUser.Params = MetierParametre.LoadFromAllMagasinProfil(Ctx, Replicateur.CurrentLicence, Parametre.Params.Set, Replicateur.CurrentService.NoMagasin, Replicateur.CurrentUser.No_Profil);
                Parametre.CurrentUser.Params.Drafting = Replicateur.CurrentService.IsolatedMode;
            }
            catch (global::System.Exception e)
            {
                // Errors are wrapped with a translated message; the AfterLogin handler catches
                // them, logs them as critical and closes the replicator.
                throw new global::System.Exception(LoadResources.LoadPack.Translate("Erreur au chargement des paramètres utilisateur"), e);
            }

        }
        /// <summary>
        /// Raises EvConnection with this instance as sender; the AfterLogin handler queues this on
        /// the UI thread.
        /// </summary>
        public void OnEvConnection()
        {
            if (this.EvConnection != null)
                this.EvConnection(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raises the failure event only if it has subscribers. Connect calls it directly, and
        /// _Connect queues it on the UI thread.
        /// </summary>
        public void OnEvEchecConnection()
        {
            if (this.EvEchecConnection != null)
                this.EvEchecConnection(this, EventArgs.Empty);
        }
    }
}
