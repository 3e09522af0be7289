using System;
using System.Net;
using System.Web;

namespace EmbeddedHttpServer.Exceptions
{
	/// <summary>
	/// When no msg is given, Message is the standard reason phrase for ErrorCode. For example, 404
	/// gives "Not Found".
	/// </summary>
	public class HttpErrorException : Exception
	{
		/// <summary>
		/// récupère un message correspondant au code
		/// </summary>
		/// <param name="code">le type d'erreur</param>
		/// <returns>l'erreur cirreponsdante</returns>
		public static string GetMsgFor(HttpStatusCode code)
		{
			return HttpWorkerRequest.GetStatusDescription((int)code);
		}

		/// <summary>
		/// construit une exception à partir d'un code d'erreur
		/// </summary>
		/// <param name="errorCode">le code d'erreur http</param>
		/// <param name="msg">text optionnel à afficher en sus des informations normales</param>
		/// <param name="apiError">construit une erreur qui sera prise en compte par la MVC</param>
		public HttpErrorException(HttpStatusCode errorCode, string msg = null, bool apiError = false) : base(msg == null ? GetMsgFor(errorCode) : msg)
		{
			ErrorCode = errorCode; APIError = apiError;
		}

		public readonly HttpStatusCode ErrorCode;
		public readonly bool APIError;
	}
}
