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
        private readonly object _Sync = new object();

        public void Init(string diskDirectory, LogLevel minLevel)
        {
            Directory = diskDirectory;
            MinLevel = minLevel;
            if (!string.IsNullOrEmpty(diskDirectory))
                System.IO.Directory.CreateDirectory(diskDirectory);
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
        public ULogSystem LogSystem { get; }

        public ULog(string name, ULogSystem logSystem)
        {
            Name = name;
            LogSystem = logSystem ?? new ULogSystem();
        }

        public ULog(string name, ULog parent) : this(name, parent?.LogSystem)
        {
            Parent = parent;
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

        public void Error(string format, params object[] args) { Log(LogLevel.Error, format, args); }
        public void Critical(string message, Exception ex) { Log(LogLevel.Critical, message + " : " + ex); }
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
