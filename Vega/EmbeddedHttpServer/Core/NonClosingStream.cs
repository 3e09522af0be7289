using System;
using System.IO;

namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Crée un flux ne supportant pas la fermeture.
    /// </summary>
    public class NonClosingStream : Stream
    {
        /// <summary>
        /// Every member forwards to this stream except Close. Stream.Dispose goes through Close, so
        /// disposing the wrapper, or a reader or compressor built on it, leaves this stream open.
        /// </summary>
        private Stream SourceStream;

        /// <summary>
        /// Encapsule le flux indiqué pour qu'il ne puisse pas être fermé.
        /// </summary>
        /// <param name="SourceStream">Flux normal</param>
        public NonClosingStream(Stream SourceStream)
        {
            // Not checked for null; a null source only fails at the first forwarded call.
            this.SourceStream = SourceStream;
        }

        /// <summary>
        /// Obtient une valeur indiquant si le flux en cours supporte la lecture.
        /// </summary>
        public override bool CanRead { get { return this.SourceStream.CanRead; } }

        /// <summary>
        /// Obtient une valeur indiquant si le flux en cours supporte le déplacement dans ses données.
        /// </summary>
        public override bool CanSeek { get { return this.SourceStream.CanSeek; } }

        /// <summary>
        /// Obtient une valeur indiquant si le flux en cours supporte l'enregistrement de donnée.
        /// </summary>
        public override bool CanWrite { get { return this.SourceStream.CanWrite; } }

        /// <summary>
        /// Transmet les données au niveau de persistance suivant.
        /// </summary>
        public override void Flush()
        {
            // Flush still reaches the source. Data pushed through a wrapper, including a final
            // block written when a compressor is disposed, arrives even though Close does nothing.
            this.SourceStream.Flush();
        }

        /// <summary>
        /// Obtient la taille des données.
        /// </summary>
        public override long Length { get { return this.SourceStream.Length; } }

        /// <summary>
        /// Obtient ou défini la position courante.
        /// </summary>
        public override long Position
        {
            // Position is shared with the source, so a move through the wrapper is seen by every
            // other user of the source.
            get { return SourceStream.Position; }
            set { SourceStream.Position = value; }
        }

        /// <summary>
        /// Lit des données.
        /// </summary>
        /// <param name="buffer">Tampon de destination.</param>
        /// <param name="offset">Décalage à partir du quel il faut commencer la lecture.</param>
        /// <param name="count">Nombre d'octets à lire.</param>
        /// <returns>Le nombre d'octets lus.</returns>
        /// <exception cref="ArgumentException">La somme du décalage et du nombre d'octets est supérieure à la longueur du tampon.</exception>
        /// <exception cref="ArgumentNullException">Le tampon est null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Le décalage ou le nombre d'octets est défini en dessous de 0.</exception>
        /// <exception cref="IOException">Un problème est survenu dans les données entrantes.</exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Returns whatever the source returns, which can be fewer bytes than count, or 0 at
            // the end.
            return this.SourceStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Déplace la position courant aux valeurs indiquées.
        /// </summary>
        /// <param name="offset">Position à rejoindre</param>
        /// <param name="origin">Base de calcul de la position source.</param>
        /// <returns>Position trouvée.</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.SourceStream.Seek(offset, origin);
        }

        /// <summary>
        /// Change la taille du flux à la longueur indiquée.
        /// </summary>
        /// <param name="value">Longueur supposée du flux.</param>
        public override void SetLength(long value)
        {
            // Resizes the source itself; the wrapper keeps no separate state.
            this.SourceStream.SetLength(value);
        }

        /// <summary>
        /// Ecris un bloc d'octets dans le flux courant avec les données du tampon en cours.
        /// </summary>
        /// <param name="buffer">Données à transmettre.</param>
        /// <param name="offset">Décalage à prendre en considération dans le tableau.</param>
        /// <param name="count">Nombre d'octets à écrire.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.SourceStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Sans effet : le flux source reste ouvert.
        /// </summary>
        public override void Close()
        {
        }
    }
}
