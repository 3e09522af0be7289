/*
 * StreamWriter using UTF-8 without a BOM, whose Close only flushes and leaves the underlying
 * stream open.
 */
using System.IO;
using System.Text;

namespace EmbeddedHttpServer.Utils
{
	public class NonClosableStreamWriter : StreamWriter
	{
		public NonClosableStreamWriter(Stream baseStream) : base(baseStream, new UTF8Encoding(false, true), 1024, true) { }

		public override void Close()
		{
			Flush();
		}
	}
}
