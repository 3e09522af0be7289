using EmbeddedHttpServer.Core;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EmbeddedHttpServer.Utils
{
	/// <summary>
	/// Holds sessions in two concurrent maps, one by ID and one by EpId. A session with a null EpId
	/// can only be found by ID.
	/// </summary>
	public class HttpSessionsManager
	{
		/// <summary>
		/// rechercher une session existante
		/// </summary>
		/// <param name="sessionId">l'id de la session</param>
		/// <returns>la session existante ou nulle si non trouvée</returns>
		public HttpSession FetchById(string sessionId)
		{
			// Null, empty or blank IDs return null without a lookup, because ConcurrentDictionary
			// throws on a null key.
			if (sessionId == null || sessionId.Trim() == "") { return null; }
			HttpSession session = null; _Sessions.TryGetValue(sessionId, out session);
			return session;
		}

		/// <summary>
		/// rechercher une session existante en fonction d'un éprouvé par les clé partagé
		/// </summary>
		/// <param name="epId">l'éprouvé</param>
		/// <returns>la session existant ou nulle si non trouvée</returns>
		public HttpSession FetchByEpId(string epId)
		{
			if (epId == null || epId.Trim() == "") { return null; }
			HttpSession session = null; _SessionsByEpId.TryGetValue(epId, out session);
			return session;
		}

		public delegate bool SessionsSelector(HttpSession session);

		/// <summary>
		/// rechercher les sessions selon un certain nombre de critère
		/// </summary>
		/// <param name="predicate"></param>
		/// <returns>collection de sessions réponsant aux critères</returns>
		public HttpSession[] Search(SessionsSelector predicate)
		{
			List<HttpSession> l = new List<HttpSession>();
			// ConcurrentDictionary.Values is a snapshot, so sessions registered or destroyed
			// during the search may or may not be seen.
			foreach (HttpSession session in _Sessions.Values) { if (predicate(session)) { l.Add(session); } }
			return l.ToArray();
		}

		/// <summary>
		/// enregistrer une nouvelle session
		/// il est possible de fournir une réponse pour le cas ou il y aurai une
		/// enregistrement de cookie sans se préoccuper des problèmes de hashage
		/// </summary>
		/// <param name="session">la session à enregistrer</param>
		/// <param name="response">persistance optionnelle pour enregistrer le cookie</param>
		public void RegisterSession(HttpSession session, HttpResponse response = null)
		{
			// Registering an ID that is already present replaces the earlier session without
			// disposing it.
			_Sessions[session.ID] = session;
			if (session.EpId != null) { _SessionsByEpId[session.EpId] = session; }
			if (response != null)
			{
				// The cookie is passed the request's IsSSL flag. The session is also put on the
				// request, so it is usable before the client sends the cookie back.
				response.SetCookie("SESSION_ID", session.ID, response.Request.IsSSL, 0, "/");
				response.Request._Session = session;
			}
		}

		/// <summary>
		/// détruit une session pour la désengregistrer des sessions actives
		/// </summary>
		/// <param name="session">la session à détruire</param>
		public void DestroySession(HttpSession session)
		{
			if (session == null) { return; }
			HttpSession dummy = null;
			if (session.EpId != null)
			{ _SessionsByEpId.TryRemove(session.EpId, out dummy); }
			// dummy ends up holding what was removed from the ID map, so only that entry is
			// disposed. If the ID was not registered, nothing is disposed.
			_Sessions.TryRemove(session.ID, out dummy);
			if (dummy != null) { dummy.Dispose(); }
		}

		private readonly ConcurrentDictionary<string, HttpSession> _Sessions = new ConcurrentDictionary<string, HttpSession>();
		private readonly ConcurrentDictionary<string, HttpSession> _SessionsByEpId = new ConcurrentDictionary<string, HttpSession>();
	}
}
