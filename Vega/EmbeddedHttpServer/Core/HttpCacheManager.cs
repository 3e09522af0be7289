/*
 * Keeps rendered content in memory under the file name plus an optional culture language code. On
 * a miss it builds the content by running a caller callback that writes into a memory stream. Hit
 * returns the bytes, SendToResponse writes them with a content length, and Invalidate drops an
 * entry. CacheSize holds the total of the cached bytes and is updated under a lock.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;

namespace EmbeddedHttpServer.Core
{
	public class HttpCacheManager
	{
		public class RetrieveDataEventArgs
		{
			public readonly CultureInfo Culture;
			public readonly Stream OutStream;

			internal RetrieveDataEventArgs(CultureInfo culture, Stream outStream)
			{ Culture = culture; OutStream = outStream; }
		}

		public delegate void RetrieveDataHandler(RetrieveDataEventArgs renderArgs);

		private int _CacheSize = 0;
		private ConcurrentDictionary<string, byte[]> _CacheData = new ConcurrentDictionary<string, byte[]>();

		public int CacheSize { get { return _CacheSize; } }

		public HttpCacheManager()
		{
		}

		public void SendToResponse(HttpResponse response, string fileName, RetrieveDataHandler cacheBuilder, CultureInfo culture = null)
		{
			byte[] data = Hit(fileName, cacheBuilder, culture);
			if (data != null) { response.ContentLength = data.Length; response.Write(data, 0, data.Length); }
		}

		public void Invalidate(string filename)
		{
			byte[] outptr = null;
			if (_CacheData.TryRemove(filename, out outptr) && outptr != null)
			{
				lock (_CacheData) { _CacheSize -= outptr.Length; }
			}
		}

		public byte[] Hit(string fileName, RetrieveDataHandler cacheBuilder, CultureInfo culture = null)
		{
			//tente de récupérer un fichier en cache
			byte[] data = null;
			string fn = fileName;
			// For example, "index.html" with a French culture becomes "index.html-fr"; Invalidate
			// must be given this full key, suffix included.
			if (culture != null) { fn += "-" + culture.TwoLetterISOLanguageName; }
			if (!_CacheData.TryGetValue(fn, out data))
			{
				using (MemoryStream buf = new MemoryStream())
				{
					RetrieveDataEventArgs e = new RetrieveDataEventArgs(culture, new NonClosingStream(buf));
					cacheBuilder(e);
					e.OutStream.Flush();
					buf.Flush();
					data = new byte[buf.Length];
					// buf is read only after the callback returns, so the callback must leave it
					// open.
					buf.Position = 0; buf.Read(data, 0, data.Length);
				}
				// If another thread added the key first, TryAdd fails and the size is not counted
				// twice, but this call still returns the copy it built.
				if (_CacheData.TryAdd(fn, data))
				{
					lock (_CacheData) { _CacheSize += data.Length; }
				}
			}
			return data;
		}
	}
}
