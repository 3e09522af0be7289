/*
 * Runs the replication server from the console. It takes the XML configuration from the first
 * argument, or from Replicateur.xml beside the executable, and starts the daemon. Log lines are
 * echoed to the console, and the daemon is stopped on Ctrl+C.
 */
using System;
using System.IO;
using System.Threading;
using RepGestionBase;

namespace Replicateur
{
    /// <summary>
    /// Le serveur de réplication : Replicateur [fichier de configuration XML]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Replicateur.xml");
            // A missing file is not an error: the daemon then runs with a default configuration.
            ReplicationDaemon.DaemonConfig config = File.Exists(file) ? ReplicationDaemon.DaemonConfig.LoadFromXML(File.ReadAllText(file)) : new ReplicationDaemon.DaemonConfig();
            ReplicationDaemon daemon = new ReplicationDaemon(config);
            logger.ULog.AppLog.LogSystem.LogsCallback = line => Console.WriteLine(line);
            daemon.Start();
            ManualResetEvent stop = new ManualResetEvent(false);
            // Cancelling the key press keeps the process alive, so the wait returns and
            // daemon.Stop still runs.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            daemon.Stop();
        }
    }
}
