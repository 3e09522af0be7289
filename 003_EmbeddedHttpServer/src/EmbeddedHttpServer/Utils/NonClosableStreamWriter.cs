using System.IO;

namespace EmbeddedHttpServer.Utils
{
	public class NonClosableStreamWriter : StreamWriter
	{
		public NonClosableStreamWriter(Stream baseStream) : base(baseStream) { }

		public override void Close()
		{
			Flush();
		}
	}
}
