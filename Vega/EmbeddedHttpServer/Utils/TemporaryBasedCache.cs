/*
 * Memoizes values by key. Fetch returns the cached value, or builds one with the given callback
 * and stores it.
 */
using System.Collections.Concurrent;

namespace EmbeddedHttpServer.Utils
{
	public class TemporaryBasedCache<TypeKey, TypeValue>
	{
		public delegate TypeValue CreateValueHandler(TypeKey key);

		public TypeValue Fetch(TypeKey key, CreateValueHandler createHandler = null)
		{
			TypeValue value;
			if (_Cache.TryGetValue(key, out value)) { return value; }
			if (createHandler == null) { return default(TypeValue); } // sans créateur, une clé absente du cache ne donne rien
			value = createHandler(key);
			// Concurrent misses may each run the callback; the first add wins, but each caller
			// gets the value it built.
			_Cache.TryAdd(key, value);
			return value;
		}

		private readonly ConcurrentDictionary<TypeKey, TypeValue> _Cache = new ConcurrentDictionary<TypeKey, TypeValue>();
		private int _MaxNbElements = 100;
		public TemporaryBasedCache(int maxElements = 100)
		{
			_MaxNbElements = maxElements;
		}
	}
}
