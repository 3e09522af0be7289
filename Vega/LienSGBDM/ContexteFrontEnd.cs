/*
 * Connects the front end's business operations to the replication service held in
 * SGBDM.Replicateur. Every constructor copies that service's current rights, token, licence and
 * mode flags into the base context, and keeps the service for uploads and messages. Replication
 * instructions are sent under a shared lock and tagged with the name of the open transaction, if
 * there is one. Transaction, Commit and RollBack drive a server-side transaction through
 * TRANSACTION, COMMIT and ROLLBACK queries, with a nesting counter so that only the outermost
 * Commit is sent. LockContexteMetier and UnLock pair up to borrow and return one pooled SQL
 * connection.
 */
using IOLicence;
using logger;
using NetworkLayer;
using NetworkLayer.Comm;
using RepClient;
using RepClient.Api;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Data;
using System.IO;
using TemplateObjet;
using Parametre;

using utilitaires;


namespace LienSGBDM
{
	public class ContexteFrontEnd : ContexteMetier
	{
		/// <summary>
		/// The open replication transaction, or null when there is none; sends, Commit, RollBack
		/// and IsTransaction all read and write it under _Mutex.
		/// </summary>
		private ContexteTransaction _ContexteTransaction;

		public readonly RepStream RepStream;

		public override ApiClientsManager APIs => RepStream.APIs;

		/// <summary>
		/// Serialises sends and transaction changes, so two threads cannot both start a transaction
		/// or both commit the same one.
		/// </summary>
		private readonly object _Mutex = new object();

		/// <summary>
		/// Set only on contexts built by LockContexteMetier; UnLock hands this connection back to
		/// _LockPool.
		/// </summary>
		private IDbConnection _LockSqlConnection;

		private ISqlConnectionsPool _LockPool;

		/// <summary>
		/// Runs against the shared connection list SGBDM.ListeConnexions rather than one fixed
		/// connection.
		/// </summary>
		public ContexteFrontEnd(ProgressTraitment ProgressTraitment) : base(ProgressTraitment, SGBDM.ListeConnexions, CurrentUser.Params, SGBDM.Replicateur.CurrentRights, SGBDM.Replicateur.CurrentService.TestingMode, SGBDM.Replicateur.CurrentToken.NoMagasin, SGBDM.Replicateur.CurrentToken.CodeCaisse, SGBDM.Replicateur.CurrentLicence, SGBDM.Replicateur.CurrentService.NoReplicateur, SGBDM.Replicateur.CurrentService.IsMasterRep, (SGBDM.Replicateur.CurrentUser.ProfilToken == TokenKind.CloseSurface), SGBDM.Replicateur.CurrentService.NUR, SGBDM.Replicateur.CurrentService.IsolatedMode, SGBDM.Replicateur.CurrentUser.macHash, SGBDM.Replicateur.CurrentService.ModeEcoleCaisse)
		{
			RepStream = SGBDM.Replicateur;
			_WebAPI = RepStream.WebAPI;
		}

		/// <summary>
		/// Wraps the given connection in a SqlDirectConnection, so this context works on that
		/// single connection; LockContexteMetier uses this overload.
		/// </summary>
		public ContexteFrontEnd(ProgressTraitment ProgressTraitment, IDbConnection SQLConnection) : base(ProgressTraitment, new SqlDirectConnection(SGBDM.ListeConnexions, SQLConnection), CurrentUser.Params, SGBDM.Replicateur.CurrentRights, SGBDM.Replicateur.CurrentService.TestingMode, SGBDM.Replicateur.CurrentToken.NoMagasin, SGBDM.Replicateur.CurrentToken.CodeCaisse, SGBDM.Replicateur.CurrentLicence, SGBDM.Replicateur.CurrentService.NoReplicateur, SGBDM.Replicateur.CurrentService.IsMasterRep, (SGBDM.Replicateur.CurrentUser.ProfilToken == TokenKind.CloseSurface), SGBDM.Replicateur.CurrentService.NUR, SGBDM.Replicateur.CurrentService.IsolatedMode, SGBDM.Replicateur.CurrentUser.macHash, SGBDM.Replicateur.CurrentService.ModeEcoleCaisse)
		{
			RepStream = SGBDM.Replicateur;
			_WebAPI = RepStream.WebAPI;
		}

		/// <summary>
		/// Passes the reader itself where the other overloads pass a ProgressTraitment, and binds
		/// to the reader's own SQL connection.
		/// </summary>
		public ContexteFrontEnd(SQLDirectReader Source) : base(Source, new SqlDirectConnection(SGBDM.ListeConnexions, Source.SQLConnection), CurrentUser.Params, SGBDM.Replicateur.CurrentRights, SGBDM.Replicateur.CurrentService.TestingMode, SGBDM.Replicateur.CurrentToken.NoMagasin, SGBDM.Replicateur.CurrentToken.CodeCaisse, SGBDM.Replicateur.CurrentLicence, SGBDM.Replicateur.CurrentService.NoReplicateur, SGBDM.Replicateur.CurrentService.IsMasterRep, (SGBDM.Replicateur.CurrentUser.ProfilToken == TokenKind.CloseSurface), SGBDM.Replicateur.CurrentService.NUR, SGBDM.Replicateur.CurrentService.IsolatedMode, SGBDM.Replicateur.CurrentUser.macHash, SGBDM.Replicateur.CurrentService.ModeEcoleCaisse)
		{
			RepStream = SGBDM.Replicateur;
			_WebAPI = RepStream.WebAPI;
		}

		/// <summary>
		/// Static because a base-constructor argument is evaluated before the instance exists;
		/// builds progress tracking on the CMetier's logs.
		/// </summary>
		private static ProgressTraitment CreateTraitment(CMetier cmetier)
		{
			return new ProgressTraitment(cmetier.Logs);
		}

		public ContexteFrontEnd(CMetier CMetier) : base(CreateTraitment(CMetier), SGBDM.ListeConnexions, CurrentUser.Params, SGBDM.Replicateur.CurrentRights, SGBDM.Replicateur.CurrentService.TestingMode, SGBDM.Replicateur.CurrentToken.NoMagasin, SGBDM.Replicateur.CurrentToken.CodeCaisse, SGBDM.Replicateur.CurrentLicence, SGBDM.Replicateur.CurrentService.NoReplicateur, SGBDM.Replicateur.CurrentService.IsMasterRep, (SGBDM.Replicateur.CurrentUser.ProfilToken == TokenKind.CloseSurface), SGBDM.Replicateur.CurrentService.NUR, SGBDM.Replicateur.CurrentService.IsolatedMode, SGBDM.Replicateur.CurrentUser.macHash, SGBDM.Replicateur.CurrentService.ModeEcoleCaisse)
		{
			RepStream = SGBDM.Replicateur;
			_WebAPI = RepStream.WebAPI;
		}

		public ContexteFrontEnd(ProgressTraitment ProgressTraitment, CMetier CMetier) : base(ProgressTraitment, SGBDM.ListeConnexions, CurrentUser.Params, SGBDM.Replicateur.CurrentRights, SGBDM.Replicateur.CurrentService.TestingMode, SGBDM.Replicateur.CurrentToken.NoMagasin, SGBDM.Replicateur.CurrentToken.CodeCaisse, SGBDM.Replicateur.CurrentLicence, SGBDM.Replicateur.CurrentService.NoReplicateur, SGBDM.Replicateur.CurrentService.IsMasterRep, (SGBDM.Replicateur.CurrentUser.ProfilToken == TokenKind.CloseSurface), SGBDM.Replicateur.CurrentService.NUR, SGBDM.Replicateur.CurrentService.IsolatedMode, SGBDM.Replicateur.CurrentUser.macHash, SGBDM.Replicateur.CurrentService.ModeEcoleCaisse)
		{
			RepStream = SGBDM.Replicateur;
			_WebAPI = RepStream.WebAPI;
		}

		public override string SendFilesToReplicateur(string filename, string filename_to = null)
		{
			// The remote name defaults to the bare file name, so C:\tmp\a.csv is sent as a.csv.
			if (filename_to == null) {
				filename_to = Path.GetFileName(filename);
			}
			return RepStream.UploadFile(ProgressTraitment, filename, filename_to, true, 10);
		}

		public override string SendFilesToReplicateur(Stream data, string filename_to = null)
		{
			// Spools the stream to a temporary file, which the using block closes before the
			// upload reads it. Without a target name a new GUID is used, and the temporary file is
			// deleted whether or not the upload succeeds.
			string tmpnam = Path.GetTempFileName();
			using (Stream fd = File.Create(tmpnam)) {
				data.CopyTo(fd);
			}
			try {
				return SendFilesToReplicateur(tmpnam, (filename_to == null) ? Guid.NewGuid().ToString() : filename_to);
			} finally {
				File.Delete(tmpnam);
			}
		}

		public override NoReturns SendToReplicateur(Instructions Instructions, RepPriorities RepPriorities = RepPriorities.Standard, JobTypes JobTypes = JobTypes.PlusRapide, string[] No_Magasins = null, bool Differee = false)
		{
			lock (_Mutex) {
				try {
					RepMessage Message = SGBDM.SendToReplicateur(ProgressTraitment, ReturnTransactionName(), Instructions, RepPriorities, JobTypes, No_Magasins, Differee);
					// Any answer code other than 250 becomes a RepException; on success _Compteur
					// goes up and StrErr is parsed as NoReturns XML.
					if (Message.AnswerCode != 250) {
						throw new RepException(Message);
					}
					_Compteur++;
					return SerializableXml<NoReturns>.LoadFromXML(Message.StrErr);
				} catch {
					// Any failure, including an unreadable reply, drops the open transaction
					// locally without sending ROLLBACK, so a later RollBack sends nothing.
					_ContexteTransaction = null;
					throw;
				}
			}
		}

			/// <summary>
			/// Returns the empty string when no transaction is open or the transaction has no name
			/// yet.
			/// </summary>
			private string ReturnTransactionName()
			{
			    if (_ContexteTransaction == null || _ContexteTransaction.TransactionName == null)
			        {
			            return "";
			        }
			    return _ContexteTransaction.TransactionName;
			}


		public override NoReturns SendToReplicateur(RepJob Job)
		{
			lock (_Mutex) {
				try {

					// Overwrites any name already set on the job with the current transaction's
					// name.
					Job.NomDeTransation = ReturnTransactionName();
					RepMessage Message = SGBDM.SendToReplicateur(ProgressTraitment, Job);
					if (Message.AnswerCode != 250) {
						throw new RepException(Message);
					}
					_Compteur++;
					return SerializableXml<NoReturns>.LoadFromXML(Message.StrErr);
				} catch {
					_ContexteTransaction = null;
					throw;
				}
			}
		}

		public override void EnqueueWork(RepQueuedWork Work, DateTime executionDate = default(DateTime))
		{
			// Goes straight to the replicator, without the lock and without a transaction name.
			SGBDM.Replicateur.EnqueueWork(ProgressTraitment, Work, executionDate);
		}

		public override bool IsTransaction {
			get {
				lock (_Mutex) {
					return _ContexteTransaction != null;
				}
			}
		}

		public override NoReturns Commit()
		{
			ContextEventCommitArgs evArgs = null;
			ContexteTransaction ContexteTransaction = null;
			try {
				lock (_Mutex) {
					if (_ContexteTransaction == null) {
						// Raised when Commit runs with no matching Transaction call.
						throw new UEG_Exception(16777375, new object[0]);
					}
					// Nested calls share one object. Two Transaction calls leave Cpt at 2; the
					// first Commit only lowers it to 1 and returns an empty NoReturns, and the
					// second reaches 0 and sends COMMIT.
					_ContexteTransaction.Cpt--;
					if (_ContexteTransaction.Cpt == 0) {
						NoReturns Retour;
						try {
							RepMessage Message = null;
							// While COMMIT runs, server notices tagged with the transaction name
							// feed progress through _NetworkNoticeHandler; the finally removes the
							// handler even if Send throws.
							RepStream.InterceptNotice(_ContexteTransaction.TransactionName, _NetworkNoticeHandler);
							try {
								VNWPacket Pk = VNWPacket.BuildQuery("COMMIT", _ContexteTransaction.TransactionName);

								Pk.SetEncryption(VNWCrypting.NoCrypting);
								Message = SGBDM.Replicateur.Send(ProgressTraitment, Pk);
							} finally {
								RepStream.StopInterceptNotice(_ContexteTransaction.TransactionName, _NetworkNoticeHandler);
							}
							if ((Message != null) && (Message.AnswerCode != 250)) {
								// A reply containing this French cancellation text is raised as
								// CancelException instead of RepException.
								if (Message.StrErr.IndexOf("Annulation demandée par l'utilisateur") >= 0) {
									throw new CancelException();
								}
								throw new RepException(Message);
							}
							Retour = SerializableXml<NoReturns>.LoadFromXML(Message.StrErr);
							evArgs = new ContextEventCommitArgs(Retour);
							// Captured before OnEvReload, so OnEvCloture still fires after the
							// lock is released even if a reload handler throws.
							ContexteTransaction = _ContexteTransaction;
							_ContexteTransaction.OnEvReload(evArgs);
						} finally {
							// Whether COMMIT succeeds or fails, the transaction ends locally.
							_ContexteTransaction = null;
						}
						return Retour;
					}
					return new NoReturns();
				}
			} finally {
				// Raised after _Mutex is released, so closing handlers do not run while holding
				// the lock.
				if (ContexteTransaction != null) {
					ContexteTransaction.OnEvCloture(evArgs);
				}
			}
		}

		private bool _NetworkNoticeHandler(VNWClient Source, string Notice, string NoticeMsg)
		{
			// Sets CurrentNbMade to the number in the notice by adding the difference: with 3
			// done, a notice of "10" adds 7. Text that fails to parse counts as 0.
			int NbMade = 0;
			try {
				NbMade = Convert.ToInt32(NoticeMsg);
			} catch {
			}
			ProgressTraitment.Stats.CurrentNbMade += (NbMade - ProgressTraitment.Stats.CurrentNbMade);
			return false;
		}

		public override void RollBack()
		{
			lock (_Mutex) {
				try {
					// Rolls back the whole transaction whatever the nesting count, and does
					// nothing outside a transaction; the state is cleared even if ROLLBACK fails.
					if (_ContexteTransaction != null) {
						VNWPacket Pk = VNWPacket.BuildQuery("ROLLBACK", ReturnTransactionName());
						Pk.SetEncryption(VNWCrypting.NoCrypting);
						RepMessage Message = SGBDM.Replicateur.Send(ProgressTraitment, Pk);
						if (Message.AnswerCode != 250) {
							throw new RepException(Message);
						}
					}
				} finally {
					_ContexteTransaction = null;
				}
			}
		}

		public override ContexteTransaction Transaction(bool Reload = true, bool purgeOld = false)
		{
			lock (_Mutex) {
				try {
					if (_ContexteTransaction == null) {
						_ContexteTransaction = new ContexteTransaction();
						// Only the outermost call talks to the server. The payload is both flags
						// as text, for example "True:False", and the reply's StrErr becomes the
						// transaction name.
						VNWPacket Pk = VNWPacket.BuildQuery("TRANSACTION", Reload + ":" + purgeOld);
						Pk.SetEncryption(VNWCrypting.NoCrypting);
						RepMessage Message = SGBDM.Replicateur.Send(ProgressTraitment, Pk);
						if (Message.AnswerCode != 250) {
							throw new RepException(Message);
						}
						// _Compteur restarts at 0 for each new transaction and counts the
						// successful sends in it.
						_Compteur = 0;
						_ContexteTransaction.TransactionName = Message.StrErr;
					}
				} catch {
					// A failed start leaves no transaction behind, so the next call tries again
					// from scratch.
					_ContexteTransaction = null;
					throw;
				}
				// Nested calls skip the block above and only raise the count, ignoring Reload and
				// purgeOld.
				_ContexteTransaction.Cpt++;
				return _ContexteTransaction;
			}
		}

		public override ContexteMetier LockContexteMetier()
		{
			// The borrowed connection is recorded on the new context, not on this one, so UnLock
			// must be called on the returned object.
			IDbConnection cnx = Pool.GetConnection(ProgressTraitment);
			return new ContexteFrontEnd(ProgressTraitment, cnx) {
				_LockSqlConnection = cnx,
				_LockPool = Pool
			};
		}

		public override void UnLock()
		{
			// Does nothing on contexts not created by LockContexteMetier.
			if (_LockSqlConnection != null) {
				_LockPool.Delock(_LockSqlConnection);
			}
		}

		public override ContexteMetier GetNewConnexion()
		{
			// Creates a fresh context on the shared connection list with the same progress
			// tracking; it starts outside any transaction.
			return new ContexteFrontEnd(ProgressTraitment);
		}
	}
}
