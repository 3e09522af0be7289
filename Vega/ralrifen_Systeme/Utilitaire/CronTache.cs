using System;
using System.IO;
using System.Net.Mail;
using IOLicence;
using NetworkLayer.Utilitaires;
using PlugIns;
using RepGestionBase;
using TemplateObjet;

namespace ralrifen_Systeme.Utilitaire
{
    /// <summary>
    /// Une tâche planifiée du réplicateur
    /// </summary>
    public abstract class CronTache
    {
        public class CronTacheRunOutArgs
        {
            public bool IsError;
            public string Message = "";
        }

        /// <summary>
        /// Le profil qui a planifié la tâche
        /// </summary>
        public string NoProfil { get; set; } = "";

        public virtual void LoadArgs(string Xml)
        {
        }

        protected abstract void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs);

        /// <summary>
        /// Exécute la tâche ; une exception la marque en erreur
        /// </summary>
        public CronTacheRunOutArgs Execute(ContexteReplicateur ctx)
        {
            CronTacheRunOutArgs outArgs = new CronTacheRunOutArgs();
            try
            {
                Run(ctx, outArgs);
            }
            catch (Exception ex)
            {
                ctx.Logs.Error(ex, "Tâche {0} en échec", GetType().Name);
                outArgs.IsError = true;
                outArgs.Message += ex.Message;
            }
            return outArgs;
        }

        /// <summary>
        /// Dépose les fichiers sous leurs noms à l'adresse (FTP si elle a un hôte, sinon un dossier) et les envoie par
        /// courriel à l'adresse donnée (serveur SMTP de la configuration du réplicateur)
        /// </summary>
        protected void SendFiles(ContexteReplicateur ctx, VNWURL URL, string EmailAddress, string NoProfil, string From, string Subject, string HtmlBody, string[] TempFiles, string[] Names, bool ToUrl, bool Zip)
        {
            if (URL != null && (URL.Host != "" || URL.Path != ""))
            {
                if (URL.Host != "")
                {
                    FtpClient ftp = new FtpClient(ctx.Daemon.Config.Proxy) { URL = URL };
                    ftp.Login(ctx.ProgressTraitment);
                    for (int i = 0; i < TempFiles.Length; i++)
                        ftp.Upload(ctx.ProgressTraitment, TempFiles[i], Names[i]);
                    ftp.Close();
                }
                else
                {
                    Directory.CreateDirectory(URL.Path);
                    for (int i = 0; i < TempFiles.Length; i++)
                        File.Copy(TempFiles[i], Path.Combine(URL.Path, Names[i]), true);
                }
            }
            if (!string.IsNullOrEmpty(EmailAddress))
            {
                using (MailMessage mail = new MailMessage(string.IsNullOrEmpty(From) ? ctx.Daemon.Config.MailFrom : From, EmailAddress, Subject, HtmlBody) { IsBodyHtml = true })
                {
                    for (int i = 0; i < TempFiles.Length; i++)
                        mail.Attachments.Add(new Attachment(TempFiles[i]) { Name = Names[i] });
                    new SmtpClient(ctx.Daemon.Config.SmtpHost).Send(mail);
                }
            }
        }
    }

    /// <summary>
    /// Une tâche planifiée avec ses arguments, gardés en XML
    /// </summary>
    public abstract class CronTacheWithArgs<T> : CronTache where T : SerializableXml<T>, new()
    {
        protected T _Configuration = new T();

        protected CronTacheWithArgs()
        {
        }

        public override void LoadArgs(string Xml)
        {
            _Configuration = SerializableXml<T>.LoadFromXML(Xml) ?? new T();
        }
    }

    /// <summary>
    /// Une tâche qu'un module offre au planificateur
    /// </summary>
    public class PluginCronTache : PluginEntry
    {
        public Type TaskType { get; }
        public string ArgsTypeName { get; }
        public string CategoryPath { get; }

        public PluginCronTache(string Title, Type TaskType, string ArgsTypeName, string CategoryPath, CSTRights[] Rights)
        {
            this.Title = Title;
            this.TaskType = TaskType;
            this.ArgsTypeName = ArgsTypeName;
            this.CategoryPath = CategoryPath;
            this.Rights = Rights ?? new CSTRights[0];
        }
    }
}
