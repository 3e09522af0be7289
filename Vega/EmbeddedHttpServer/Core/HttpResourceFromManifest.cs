/*
 * Serves a resource embedded in an assembly; by default this is the assembly that called the
 * constructor. Whether the resource exists is checked once, at construction. Only then is a stream
 * factory handed to the base class. For a missing resource, the ETag getter throws
 * FileNotFoundException with the manifest name.
 */
using System.IO;
using System.Reflection;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Une ressource incorporée à un assemblage. Absente de l'assemblage, elle répond 404.
    /// </summary>
    public class HttpResourceFromManifest : HttpResourceFromStream
    {
        private readonly string _ManifestName;
        private readonly bool _Exists;

        public HttpResourceFromManifest(string path, string manifestName, Assembly assembly = null, string contentType = null, bool cacheNeverExpire = false)
            : base(path, contentType, null, cacheNeverExpire)
        {
            // GetCallingAssembly returns the assembly whose code invoked this constructor, so a
            // resource embedded in the caller's own project needs no assembly argument.
            if (assembly == null) assembly = Assembly.GetCallingAssembly();
            _ManifestName = manifestName;
            _Exists = assembly.GetManifestResourceInfo(manifestName) != null;
            if (_Exists)
                SetGetStreamHandler(delegate () { return assembly.GetManifestResourceStream(manifestName); });
        }

        public override string ETag
        {
            get
            {
                if (!_Exists)
                    throw new FileNotFoundException("ressource incorporée introuvable", _ManifestName);
                return base.ETag;
            }
        }
    }
}
