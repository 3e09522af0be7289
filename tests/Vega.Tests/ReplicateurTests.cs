/*
 * Starts one ReplicationDaemon for the test class on a database prepared by DaemonFixture and
 * talks to it over the network. RepStream opens an authenticated session. Writes then travel as
 * instruction lists, transaction commands and log lines, and their effects are read back from the
 * database directly through TestDatabase. Before the daemon starts, the fixture seeds a profile
 * holding the Designer right and a user named test attached to it. Dispose stops the daemon once
 * the class's tests are done. The licence test works on a file alone and does not use the daemon.
 */
using System;
using System.Data;
using System.IO;
using IOLicence;
using logger;
using NetworkLayer.Comm;
using RepClient;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using Xunit;

namespace Vega.Tests
{
    public class DaemonFixture : IDisposable
    {
        public readonly ReplicationDaemon Daemon;

        public DaemonFixture()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            // The insert returns the new profile number. The callback uses it to grant the
            // Designer right and to create the user test with a hex SHA-256 of its password, or to
            // re-attach that user if it already exists, so reruns keep a single user.
            contexte.SQLReader("INSERT INTO profil (libelle) VALUES ('designers') RETURNING no_profil", row =>
            {
                string profil = row.DataReader.GetString(0);
                TestDatabase.Exec((RepGestionSQL.SqlConnectionsPool)contexte.Pool, $"INSERT INTO profil_droit VALUES ({profil}, 'Designer'); " +
                    $"INSERT INTO utilisateur (login, motpasse, no_profil) VALUES ('test', encode(sha256('secret'), 'hex'), {profil}) ON CONFLICT (login) DO UPDATE SET no_profil = {profil}");
            });
            // Both ports are given as 0, and clients connect on Daemon.Port once the daemon has
            // started, so the port actually used is read back rather than fixed here.
            Daemon = new ReplicationDaemon(new ReplicationDaemon.DaemonConfig { DbUrl = TestDatabase.Url.ToString(), Port = 0, WebPort = 0 });
            Daemon.Start();
        }

        public RepStream Open(string user = "Test", string password = "secret")
        {
            RepStream stream = new RepStream();
            // Opens a session on the loopback address with the given credentials. The caller
            // closes the returned stream.
            stream.Open(new ProgressTraitment(), "127.0.0.1", user, password, new OpenConfig(), Daemon.Port);
            return stream;
        }

        public void Dispose()
        {
            Daemon.Stop();
        }
    }

    /// <summary>
    /// Tests in one named collection do not run in parallel with each other, which matters because
    /// they share the daemon and its database.
    /// </summary>
    [Collection("SGBDM.Replicateur")]
    public class ReplicateurTests : IClassFixture<DaemonFixture>
    {
        private readonly DaemonFixture _Fixture;

        public ReplicateurTests(DaemonFixture fixture)
        {
            _Fixture = fixture;
        }

        /// <summary>
        /// Wraps the instructions in one Instructions list and sends it with standard priority
        /// through the shared LienSGBDM.SGBDM link. The transaction argument is an identifier
        /// returned by a TRANSACTION command, or empty for a standalone write.
        /// </summary>
        private static RepMessage Send(RepStream stream, string transaction, params Instruction[] instructions)
        {
            Instructions list = new Instructions();
            list.AddRange(instructions);
            return LienSGBDM.SGBDM.SendToReplicateur(null, transaction, list, RepCommon.Constantes.RepPriorities.Standard, RepCommon.Constantes.JobTypes.PlusRapide);
        }

        /// <summary>
        /// Counts straight from the database, bypassing the daemon, so results show what was
        /// actually written.
        /// </summary>
        private static long Count(string sql) => TestDatabase.Long(TestDatabase.Contexte(), sql);

        [Fact]
        public void ListensOnLoopbackAndRefusesAnonymousWrites()
        {
            RepStream anonyme = _Fixture.Open("", "");
            // Empty credentials still open a stream, but an INSTRUCTIONS command sent on it is
            // answered with 530 instead of the 250 that a successful write gets.
            Assert.Equal(530, anonyme.Send(null, new VNWPacket { Command = "INSTRUCTIONS", Datas = new Instructions().ToXml() }).AnswerCode);
            anonyme.Close();
        }

        [Fact]
        public void LoginFillsUserAndRightsAndWrongPasswordIsRefused()
        {
            RepStream stream = new RepStream();
            RepClient.RepMessaging.RepConnectedUser connected = null;
            // AfterLogin hands over the user returned by the server. It is captured here so its
            // name can be checked once Open returns.
            stream.AfterLogin += (traitment, link, user) => connected = user;
            stream.Open(new ProgressTraitment(), "127.0.0.1", "Test", "secret", new OpenConfig(), _Fixture.Daemon.Port);
            // The login was sent as Test, but the stored user is test, and that stored name is
            // what comes back.
            Assert.Equal("test", connected.Name);
            // The rights come from the fixture's profile: Designer is granted and PlanAchatCreer
            // is not.
            Assert.True(stream.CurrentRights[CSTRights.Designer]);
            Assert.False(stream.CurrentRights[CSTRights.PlanAchatCreer]);
            Assert.True(stream.CurrentService.IsMasterRep);
            Assert.False(stream.CurrentLicence.HaveOption(IOLicenceOptions.DesignerBI));
            stream.Close();

            // A wrong password makes Open throw a UEG_Exception with a specific error identifier
            // instead of returning a stream.
            UEG_Exception refused = Assert.Throws<UEG_Exception>(() => _Fixture.Open("test", "faux"));
            Assert.Equal(33554580, refused.UError.IdErr);
        }

        [Fact]
        public void WritesGoThroughTheServerInOperationsAndTransactions()
        {
            // The writes below go through the process-wide LienSGBDM.SGBDM.Replicateur link, which
            // the finally block closes.
            LienSGBDM.SGBDM.Replicateur.Open(new ProgressTraitment(), "127.0.0.1", "test", "secret", new OpenConfig(), _Fixture.Daemon.Port);
            try
            {
                string libelle = Guid.NewGuid().ToString();
                // A standalone insert is answered with 250. Its StrErr carries the NoReturns XML,
                // from which the new theme key is read.
                RepMessage ok = Send(LienSGBDM.SGBDM.Replicateur, "", new InstructionInsert("theme", new Field("libelle", libelle)));
                Assert.Equal(250, ok.AnswerCode);
                string no = NoReturns.LoadFromXML(ok.StrErr).ReturnNoReturn("theme").Value;
                Assert.Equal(1, Count($"SELECT count(*) FROM theme WHERE no_theme = {no} AND libelle = '{libelle}'"));

                // One message carries two inserts, and the second names a missing column. The
                // whole message fails and the first insert is not kept. The operation stays
                // recorded with the OpeInError flag and its XML definition, as the counts below
                // check.
                RepMessage failed = Send(LienSGBDM.SGBDM.Replicateur, "", new InstructionInsert("theme", new Field("libelle", libelle + "-1")), new InstructionInsert("theme", new Field("colonne_absente", "x")));
                Assert.NotEqual(250, failed.AnswerCode);
                Assert.Contains("colonne_absente", failed.StrErr);
                Assert.Equal(0, Count($"SELECT count(*) FROM theme WHERE libelle = '{libelle}-1'"));
                Assert.Equal(1, Count($"SELECT count(*) FROM operations WHERE flag & {(int)OperationFlag.OpeInError} <> 0 AND xml_def LIKE '%{libelle}-1%'"));

                // TRANSACTION returns the new transaction identifier in StrErr. Inserts sent under
                // it are not seen by the direct count until COMMIT, and after the commit both
                // appear.
                string transaction = LienSGBDM.SGBDM.Replicateur.Send(null, VNWPacket.BuildQuery("TRANSACTION", "True:False")).StrErr;
                Send(LienSGBDM.SGBDM.Replicateur, transaction, new InstructionInsert("theme", new Field("libelle", libelle + "-2")));
                Send(LienSGBDM.SGBDM.Replicateur, transaction, new InstructionInsert("theme", new Field("libelle", libelle + "-3")));
                Assert.Equal(0, Count($"SELECT count(*) FROM theme WHERE libelle LIKE '{libelle}-%'"));
                Assert.Equal(250, LienSGBDM.SGBDM.Replicateur.Send(null, VNWPacket.BuildQuery("COMMIT", transaction)).AnswerCode);
                Assert.Equal(2, Count($"SELECT count(*) FROM theme WHERE libelle LIKE '{libelle}-%'"));

                // A second transaction ended by ROLLBACK leaves none of its inserts in the table.
                transaction = LienSGBDM.SGBDM.Replicateur.Send(null, VNWPacket.BuildQuery("TRANSACTION", "True:False")).StrErr;
                Send(LienSGBDM.SGBDM.Replicateur, transaction, new InstructionInsert("theme", new Field("libelle", libelle + "-4")));
                LienSGBDM.SGBDM.Replicateur.Send(null, VNWPacket.BuildQuery("ROLLBACK", transaction));
                Assert.Equal(0, Count($"SELECT count(*) FROM theme WHERE libelle = '{libelle}-4'"));

                ULog log = new ULog("journal-test-" + libelle, new ULogSystem());
                // Log lines are queued on the link, and FlushLogs sends them. The daemon then
                // stores each line in journaux with the journal name, the message and the process
                // identifier of the ULog.
                LienSGBDM.SGBDM.Replicateur.QueueLogs(new LogLine(log, LogLevel.Service, "ligne envoyée").LogLineEncoded);
                LienSGBDM.SGBDM.Replicateur.FlushLogs();
                Assert.Equal(1, Count($"SELECT count(*) FROM journaux WHERE journalid = 'journal-test-{libelle}' AND message = 'ligne envoyée' AND processid = '{log.ProcessId}'"));
                // The same line must appear on the daemon's web page for that journal and the
                // current day, and must be absent from the page of another journal. The page is
                // HTML-decoded so the accented text can be compared as written.
                string page = System.Net.WebUtility.HtmlDecode(new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString($"http://127.0.0.1:{LienSGBDM.SGBDM.Replicateur.CurrentService.WebPort}/ijournaux?journalid=journal-test-{libelle}&dateid={DateTime.Now:yyyy-MM-dd}"));
                Assert.Contains("ligne envoyée", page);
                Assert.DoesNotContain("ligne envoyée", new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString($"http://127.0.0.1:{LienSGBDM.SGBDM.Replicateur.CurrentService.WebPort}/ijournaux?journalid=autre-{libelle}"));
            }
            finally
            {
                LienSGBDM.SGBDM.Replicateur.Close();
            }
        }

        [Fact]
        public void QueueStatsCountOperationsAndErrors()
        {
            ContexteReplicateur contexte = TestDatabase.Contexte();
            // Counts are taken before inserting because other tests share the operations table, so
            // the assertions only require at least the rows added here.
            long avant = Count("SELECT count(*) FROM operations");
            long erreurs = Count($"SELECT count(*) FROM operations WHERE flag & {(int)OperationFlag.OpeInError} <> 0");
            // Two operations are added, one of them flagged both as waiting and as in error. Nb
            // must therefore grow by at least two and NbErr by at least one.
            TestDatabase.Exec((RepGestionSQL.SqlConnectionsPool)contexte.Pool, $"INSERT INTO operations (flag) VALUES (1), ({(int)(OperationFlag.OpeEnAttente | OperationFlag.OpeInError)})");
            IDbConnection connection = contexte.Pool.GetConnection(contexte.ProgressTraitment);
            try
            {
                // RefreshQueueStats computes the stats on the borrowed connection, which the
                // finally block returns with Delock.
                CacheOperationStats stats = CacheOperationStats.RefreshQueueStats(_Fixture.Daemon, contexte.ProgressTraitment, connection);
                Assert.True(stats.Nb >= avant + 2);
                // NbErr staying below Nb shows that only flagged operations count as errors.
                Assert.True(stats.NbErr >= erreurs + 1 && stats.NbErr < stats.Nb);
                Assert.True(stats.Size > 0);
            }
            finally
            {
                contexte.Pool.Delock(connection);
            }
        }

        [Fact]
        public void LicenceNotSignedByTheMakerGrantsNothing()
        {
            IOLicence.IOLicence licence = new IOLicence.IOLicence { LicenceID = "L-FAUSSE" };
            licence.Options.Add(new IOLicence.IOLicence.Option { Nom = IOLicenceOptions.DesignerBI, Valeur = "1" });
            // Setting the option directly makes HaveOption true in memory. The check that matters
            // comes after saving and reloading the licence.
            Assert.True(licence.HaveOption(IOLicenceOptions.DesignerBI));
            string file = Path.GetTempFileName();
            new IOLicence.Distribution.DistributionFile<IOLicence.IOLicence>(licence).Save(file);
            // The file is signed with a freshly generated 1024-bit RSA key. Loading it must yield
            // no DesignerBI option, and so must loading a path that does not exist.
            IOLicence.Distribution.DistributionSignature.Sign(file, new System.Security.Cryptography.RSACryptoServiceProvider(1024));
            Assert.False(IOLicence.IOLicence.Load(file).HaveOption(IOLicenceOptions.DesignerBI));
            Assert.False(IOLicence.IOLicence.Load(file + ".absent").HaveOption(IOLicenceOptions.DesignerBI));
        }
    }
}
