/*
 * Stores header values by name. The indexer returns null for an absent name, and Add replaces an
 * existing value.
 */
using System.Collections.Generic;

namespace EmbeddedHttpServer.Core
{
	public class HttpHeadersCollection
	{
		private Dictionary<string, string> _Headers = new Dictionary<string, string>();

		public string this[string id]
		{
			get
			{
				if (_Headers.ContainsKey(id)) { return _Headers[id]; }
				return null;
			}
		}

		internal void Add(string id, string value)
		{
			_Headers[id] = value;
		}
	}
}
