/*
 * Wraps an output stream so that bytes are sent in HTTP chunked transfer encoding. Each Write
 * becomes one chunk, and Close appends the final zero-size chunk before closing the wrapped
 * stream. Seek, Length and Position are not supported.
 */
using System;
using System.IO;
using System.Text;

namespace EmbeddedHttpServer.Core
{
	public class ChunkedTransfertStream : Stream
	{
		private Stream _BaseStream;
		/// <summary>
		/// CR LF, the separator after each chunk size line and after each chunk body.
		/// </summary>
		private byte[] _ChunkTerm = { 13, 10 };
		private bool _WriteMode = true;

		public ChunkedTransfertStream(Stream baseStream, bool writeMode = true)
		{
			_BaseStream = baseStream; _WriteMode = writeMode;
		}

		public override bool CanRead
		{
			get { return !_WriteMode; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return _WriteMode; }
		}

		public override void Flush()
		{
			_BaseStream.Flush();
		}

		public override void Close()
		{
			if (_WriteMode)
			{
				// ASCII '0' is the zero-size last chunk, and the two CR LF that follow end the
				// chunked body; without them the receiver sees no end marker.
				byte[] LastChunk = new byte[] { 48 };
				_BaseStream.Write(LastChunk, 0, LastChunk.Length);
				_BaseStream.Write(_ChunkTerm, 0, _ChunkTerm.Length);
				_BaseStream.Write(_ChunkTerm, 0, _ChunkTerm.Length);
			}
			_BaseStream.Close();
			base.Close();
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!_WriteMode) { throw new NotSupportedException(); }
			// A zero count writes nothing, because an empty chunk would be read as the end of the
			// body.
			if (count > 0)
			{
				//les chunk doivent avoir au moins 1 octet ( < 0 est impossible !)
				byte[] chunksize = Encoding.ASCII.GetBytes(count.ToString("X"));
				// The size line is uppercase hex with no padding. For example, a count of 300
				// gives "12C", followed by CR LF, the data and CR LF.
				_BaseStream.Write(chunksize, 0, chunksize.Length);
				_BaseStream.Write(_ChunkTerm, 0, _ChunkTerm.Length);
				_BaseStream.Write(buffer, offset, count);
				_BaseStream.Write(_ChunkTerm, 0, _ChunkTerm.Length);
			}
			//si un chunk de 0 octets est envoyé il y aurai ambiguité avec la fin de flux, hors dans des flux réésaux tout est possible durant leur transfert !
		}
	}
}
