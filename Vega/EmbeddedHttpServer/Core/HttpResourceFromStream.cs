using LoadResources;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;

namespace EmbeddedHttpServer.Core
{
	/// <summary>
	/// Serves a resource whose bytes come from a callback that returns a fresh stream on each call.
	/// Image types can also be served resized, with each resized copy kept in a temp file.
	/// </summary>
	public class HttpResourceFromStream : HttpResource
	{
		public delegate Stream ObtainStreamHandler();
		private string _ETag;
		private ObtainStreamHandler GetStream;
		private int _InternalRessourceDefaultMaxAge = 60; //par défaut le serveur se garde du cache pondant 60s
		private long _ContentLength = -1;
		protected DateTime _LastModified;
		private readonly Object _CacheBuildingSyncObj = new Object();
		public bool DisableAutoZip;
		protected readonly string _DataResourceFilename = "";

		public override DateTime ResourceLastModifiedDate { get { return _LastModified; } }

		public override string ETag
		{
			get
			{
				// The hash reads the whole stream once and the result is kept for every later
				// call. A resource whose bytes change keeps its first ETag.
				if (_ETag == null)
				{
					lock (_CacheBuildingSyncObj)
					{
						using (Stream stm = GetStream()) { _ETag = logger.ULogSystem.BuildSHA256(stm, false); }
					}
				}
				return _ETag;
			}
		}

		public override int MaxAge { get { return _InternalRessourceDefaultMaxAge; } }

		public override long ContentLength
		{
			get
			{
				//on renvoi soit la longueur forcée à l'avance si l'on sait est déja passé par le serveur soit la valeur la plus haute possible
				//ce qui force le serveur a terminer le buffer par un non octet et à clore la connexion (comportement non optimal en terme de bp utilisée)
				//il faudrait idéalement réduire la latence en renvoyant une longeur correcte pour les stream circulaires dès le premier appel par exemple
				//en calculant la longueur au démarrage
				return _ContentLength;
			}
		}

		/// <summary>
		/// Without a stream handler, SetGetStreamHandler must be called before the first request.
		/// </summary>
		public HttpResourceFromStream(string path, string contentType = null, ObtainStreamHandler obtainStream = null, bool cacheNeverExpire = false, bool disableAutoZip = false) : base(path)
		{
			//si le callback de stream n'est pas fournit il faut le mettre plus tard : sinon il y aura une exception dans le serveur !
			if (obtainStream != null) { SetGetStreamHandler(obtainStream); }
			_ContentType = contentType;
			if (_ContentType == null || _ContentType == "") { _ContentType = HttpResource.GetContentTypeFromFileExtension(path); }
			StringBuilder sb = new StringBuilder();
			// The 16 GUID bytes become 32 hex characters. This gives each instance its own
			// temp-file prefix, so resized copies of two resources never share a path.
			foreach (byte b in Guid.NewGuid().ToByteArray()) { sb.Append(b.ToString("x2")); }
			_DataResourceFilename = sb.ToString();
			// The last-modified date is the write time of the calling assembly's file, not of the
			// streamed data.
			_LastModified = SanitizeDateTime(File.GetLastWriteTime(System.Reflection.Assembly.GetCallingAssembly().Location));
			// 31536000 seconds is 365 days.
			if (cacheNeverExpire) { SetAgeMax(31536000); }
			DisableAutoZip = disableAutoZip;
		}

		public void SetGetStreamHandler(ObtainStreamHandler obtainStream)
		{
			GetStream = obtainStream;
			// The handler is called once here, so a null stream fails at registration rather than
			// at serve time. The probe stream is disposed straight away.
			using (Stream stm = GetStream()) { if (stm == null) { throw new FileNotFoundException(); } }
		}

		public void SetAgeMax(int maxAge)
		{
			_InternalRessourceDefaultMaxAge = maxAge;
		}

		protected override void OnServeResponse(HttpResponse response)
		{
			Stream stm = null;
			if (ContentType.StartsWith("image/"))
			{
				// les images ne sont pas renvoyés avec un flux directement il faut en premier redimensionner l'image
				int size = 0;
				// Only these exact strings give a resize. An absent or other value leaves size at
				// 0 and the original bytes are served, so there are at most eight cached sizes per
				// resource.
				switch (response.Request.QueryData["size"])
				{
					case "16":
					case "32":
					case "64":
					case "96":
					case "128":
					case "256":
					case "512":
					case "1024":
						size = Convert.ToInt32(response.Request.QueryData["size"]);
						break;
				}
				if (size == 0)
				{
					stm = GetStream();
				}
				else
				{
					//on tente de récupérer une image en cache
					StringBuilder sb = new StringBuilder();
					sb.Append(response.Request.HttpServer._Configuration.GetTmpPathDir().TrimEnd(Path.DirectorySeparatorChar));
					sb.Append(Path.DirectorySeparatorChar);
					sb.Append("embeddedhttpServerTmpFile-"); sb.Append(_DataResourceFilename);
					sb.Append("-size"); sb.Append(size);
					string outpath = sb.ToString();
					// The lock stops two requests on this instance from building the same file at
					// once. FileShare.None would make a concurrent writer fail.
					lock (_CacheBuildingSyncObj)
					{
						if (!File.Exists(outpath))
						{
							using (Stream fl = GetStream())
							{
								using (Image unscaledImg = Image.FromStream(fl))
								{
									using (Stream fs = File.Open(outpath, FileMode.Create, FileAccess.Write, FileShare.None))
									{
										using (Bitmap scaledBitmap = LoadPack.RetailImg(unscaledImg, size))
										{
											//impossible de déterminer le format en fonction des métas-données (dans .net core il n'y a plus de vérification) : il faut se baser sur l'extension du fichier forcée à l'avance
											ImageFormat outputFormat;
											// Only PNG keeps its format; every other image type is
											// re-encoded as JPEG.
											switch (_ContentType)
											{
												case "image/png": outputFormat = ImageFormat.Png; break;
												default: outputFormat = ImageFormat.Jpeg; break;
											}
											LoadPack.HiResSaveImg(scaledBitmap, fs, outputFormat);
										}
									}
								}
							}
						}
					}
					stm = File.Open(outpath, FileMode.Open, FileAccess.Read, FileShare.Read);
					if (_ContentType != "image/png") { response.ContentType = "image/jpeg"; } // l'image retaillée est en JPEG ; la ressource garde son type
				}
			}
			else { stm = GetStream(); }
			if (stm != null)
			{
				try
				{
					if (DisableAutoZip) { response.PreventZip(); }
					// For a resized image this is the length of the cached file. The value is also
					// kept, so ContentLength reports the last length served.
					response.ContentLength = stm.Length;
					_ContentLength = stm.Length;
					response.AcceptRanges = true;
					response.WriteFromStream(stm);
				}
				finally { stm.Dispose(); }
			}
			else { response.ResponseCode = HttpStatusCode.NotFound; }
		}
	}
}
