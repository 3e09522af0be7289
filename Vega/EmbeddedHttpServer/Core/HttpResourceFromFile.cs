/*
 * Serves a disk file under a URL path. The file's date, size and content are read again from disk
 * on every request, so an edited file is picked up without rebuilding the resource. The base
 * ServeResponse reads ResourceLastModifiedDate and ETag for its not-modified check, and calls
 * OnServeResponse only when the body has to be sent.
 */
using System;
using System.IO;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Un fichier du disque, relu à chaque demande.
    /// </summary>
    public class HttpResourceFromFile : HttpResource
    {
        private readonly string _DiskFile;

        public HttpResourceFromFile(string path, string diskFile) : base(path)
        {
            _DiskFile = diskFile;
            _ContentType = GetContentTypeFromFileExtension(diskFile);
        }

        /// <summary>
        /// Truncated to whole seconds by SanitizeDateTime, so it compares equal to a date that a
        /// client echoes back in an HTTP header.
        /// </summary>
        public override DateTime ResourceLastModifiedDate { get { return SanitizeDateTime(File.GetLastWriteTimeUtc(_DiskFile)); } }

        /// <summary>
        /// Même règle que HttpResponse.AssureNotModifiedOnResourceFromFilename : date et taille.
        /// </summary>
        public override string ETag { get { return ResourceLastModifiedDate.Ticks + "." + ContentLength; } }

        public override int MaxAge { get { return 60; } }

        public override long ContentLength { get { return new FileInfo(_DiskFile).Length; } }

        protected override void OnServeResponse(HttpResponse response)
        {
            // FileShare.Read keeps writers out while the body is sent. The length comes from this
            // open stream, so it matches the bytes actually written.
            using (Stream stm = File.Open(_DiskFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                response.ContentLength = stm.Length;
                response.AcceptRanges = true;
                response.WriteFromStream(stm);
            }
        }
    }
}
