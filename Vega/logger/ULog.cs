using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace logger
{
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Information = Info,
        Service = 2,
        Warning = 3,
        Error = 4,
        Critical = 5
    }

    /// <summary>
    /// Une ligne de journal : niveau, journal d'origine, date et texte.
    /// </summary>
    public class LogLine
    {
        public LogLevel Level { get; }
        public ULog Log { get; }
        public DateTime Date { get; } = DateTime.Now;
        public string Message { get; }

        public LogLine(ULog log, LogLevel level, string message)
        {
            Log = log;
            Level = level;
            Message = message;
        }

        public override string ToString()
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", Date, Level, Log?.Name, Message);
        }

        /// <summary>
        /// La ligne telle qu'elle part au réplicateur : journal, processus, NUR, niveau, date, message en base64
        /// </summary>
        public string LogLineEncoded => string.Join("\t", Log?.Name, Log?.ProcessId, Log?.LogSystem.NUR, (int)Level, Date.ToString("o"), Convert.ToBase64String(Encoding.UTF8.GetBytes(Message)));
    }

    /// <summary>
    /// Le système de journalisation : niveau minimal, répertoire des journaux sur disque et rappel.
    /// </summary>
    public class ULogSystem
    {
        public delegate void ULogCallbackHandler(LogLine logLine);

        public LogLevel MinLevel { get; set; } = LogLevel.Info;
        public string Directory { get; private set; }
        public ULogCallbackHandler LogsCallback { get; set; }
        public int NUR { get; private set; } = -1;
        public bool DebugMode
        {
            get { return MinLevel == LogLevel.Debug; }
            set { MinLevel = value ? LogLevel.Debug : LogLevel.Info; }
        }

        public void ChangeNUR(int nur)
        {
            NUR = nur;
        }
        private readonly object _Sync = new object();

        public void Init(string diskDirectory, LogLevel minLevel)
        {
            if (!string.IsNullOrEmpty(diskDirectory))
                System.IO.Directory.CreateDirectory(diskDirectory);
            Directory = diskDirectory;
            MinLevel = DebugMode ? LogLevel.Debug : minLevel;
        }

        internal void Write(LogLine line)
        {
            if (line.Level < MinLevel)
                return;
            LogsCallback?.Invoke(line);
            if (string.IsNullOrEmpty(Directory))
                return;
            lock (_Sync)
            {
                File.AppendAllText(Path.Combine(Directory, string.Format("vega-{0:yyyyMMdd}.log", DateTime.Now)), line + Environment.NewLine, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Empreinte SHA-256 du flux lu jusqu'au bout : en base 64, sinon en hexadécimal minuscule
        /// </summary>
        public static string BuildSHA256(Stream stream, bool base64)
        {
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(stream);
                return base64 ? Convert.ToBase64String(hash) : BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    /// <summary>
    /// Journal d'une opération (ou de l'application) : écrit ses lignes dans son système de journalisation.
    /// </summary>
    public class ULog
    {
        public static ULog AppLog { get; } = new ULog("Application", new ULogSystem());

        [ThreadStatic]
        private static ULog _ThreadLog;

        /// <summary>
        /// Journal du fil courant, à défaut celui de l'application
        /// </summary>
        public static ULog ThreadLog
        {
            get { return _ThreadLog ?? AppLog; }
            set { _ThreadLog = value; }
        }

        public string Name { get; }
        public ULog Parent { get; }

        /// <summary>
        /// Le processus auquel appartient le journal : celui du journal parent
        /// </summary>
        public string ProcessId { get; }

        /// <summary>
        /// Les lignes de ce journal partent au réplicateur
        /// </summary>
        public bool Propagate { get; set; }
        public ULogSystem LogSystem { get; }

        public ULog(string name, ULogSystem logSystem)
        {
            Name = name;
            LogSystem = logSystem ?? new ULogSystem();
            ProcessId = Guid.NewGuid().ToString("N");
        }

        public ULog(string name, ULog parent) : this(name, parent?.LogSystem)
        {
            Parent = parent;
            ProcessId = parent?.ProcessId ?? ProcessId;
            Propagate = parent != null && parent.Propagate;
        }

        public ULog CreateLogOperation(string name)
        {
            return new ULog(name ?? Name, this);
        }

        public void Log(LogLevel level, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            LogSystem.Write(new LogLine(this, level, message));
        }

        public void Debug(string format, params object[] args) { Log(LogLevel.Debug, format, args); }
        public void Info(string format, params object[] args) { Log(LogLevel.Info, format, args); }
        public void Warning(string format, params object[] args) { Log(LogLevel.Warning, format, args); }
        public void Warning(Exception ex, string format, params object[] args) { Log(LogLevel.Warning, format + " : " + ex, args); }
        public void Warning(Exception ex) { Log(LogLevel.Warning, ex.ToString()); }
        public void Error(Exception ex, string format, params object[] args) { Log(LogLevel.Error, format + " : " + ex, args); }
        public void Critical(Exception ex) { Log(LogLevel.Critical, ex.ToString()); }

        /// <summary>
        /// Le journal d'audit NF525 de ce journal
        /// </summary>
        public NF525Audit NF525 => new NF525Audit(this);

        /// <summary>
        /// Sous-opération chronométrée : écrit son début et sa durée
        /// </summary>
        public IDisposable Do(string format, params object[] args)
        {
            string operation = args == null || args.Length == 0 ? format : string.Format(format, args);
            Debug("Début : {0}", operation);
            return new Operation(this, operation);
        }

        private sealed class Operation : IDisposable
        {
            private readonly ULog _Log;
            private readonly string _Name;
            private readonly Stopwatch _Watch = Stopwatch.StartNew();

            public Operation(ULog log, string name)
            {
                _Log = log;
                _Name = name;
            }

            public void Dispose()
            {
                _Log.Debug("Fin : {0} ({1} ms)", _Name, _Watch.ElapsedMilliseconds);
            }
        }

        public string User { get; private set; }
        public int IdSession { get; private set; }
        public string Machine { get; private set; }
        public string Application { get; private set; }
        public System.Net.IPEndPoint RemoteEndPoint { get; private set; }

        /// <summary>
        /// Renseigne le contexte de l'opération : utilisateur, session, machine, application et correspondant réseau
        /// </summary>
        public void SetInformation(string user, int idSession, string machine, string application, System.Net.IPEndPoint remoteEndPoint)
        {
            User = user;
            IdSession = idSession;
            Machine = machine;
            Application = application;
            RemoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        /// Étape en cours de l'opération (avancement)
        /// </summary>
        public string Step { get; private set; }

        public void DoStep(string format, params object[] args)
        {
            Step = args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        public void Error(string format, params object[] args) { Log(LogLevel.Error, format, args); }
        public void Critical(string message, Exception ex) { Log(LogLevel.Critical, message + " : " + ex); }
    }

    /// <summary>
    /// Les événements d'audit NF525 : une ligne de service, qui part au réplicateur, par événement
    /// </summary>
    public class NF525Audit
    {
        private readonly ULog _Log;

        public NF525Audit(ULog log)
        {
            _Log = log;
        }

        public void Audit110_ExportationDonnees(string Message)
        {
            _Log.Log(LogLevel.Service, "NF525 110 Exportation de données : {0}", Message);
        }

        public void Audit140_ImportationDonnees(string Message, object Donnees)
        {
            _Log.Log(LogLevel.Service, "NF525 140 Importation de données : {0}", Message);
        }
    }

    /// <summary>
    /// Classes d'erreurs : bornes inférieures des identifiants d'erreur
    /// </summary>
    public class ErrorSystem
    {
        public enum ErrBaseType
        {
            Systeme = 0x01000000,
            Connexion = 0x02000000
        }
    }

    /// <summary>
    /// Une erreur codée
    /// </summary>
    public class UError
    {
        public int IdErr { get; }
        public object[] Args { get; }

        public UError(int idErr, object[] args)
        {
            IdErr = idErr;
            Args = args ?? Array.Empty<object>();
        }

        public override string ToString()
        {
            return string.Format("Erreur {0}{1}", IdErr, Args.Length == 0 ? "" : " : " + string.Join(", ", Args));
        }
    }

    /// <summary>
    /// Exception portant une erreur codée
    /// </summary>
    public class UEG_Exception : Exception
    {
        public UError UError { get; }

        public UEG_Exception(int idErr, params object[] args) : base(new UError(idErr, args).ToString())
        {
            UError = new UError(idErr, args);
        }

        public UEG_Exception(uint idErr, params object[] args) : this((int)idErr, args)
        {
        }

        public UEG_Exception(Exception inner, int idErr, params object[] args) : base(new UError(idErr, args) + (inner == null ? "" : " : " + inner.Message), inner)
        {
            UError = new UError(idErr, args);
        }

        /// <summary>
        /// Renvoie la première erreur de base de données de la chaîne des exceptions, sinon null
        /// </summary>
        public static DbException ContainsDbError(Exception e)
        {
            for (Exception current = e; current != null; current = current.InnerException)
            {
                if (current is DbException db)
                    return db;
            }
            return null;
        }
    }
}
