/*
 * Fixed-size byte array with a movable Offset/Length window over its data.
 */
using System;

namespace EmbeddedHttpServer.Core
{
	public class HttpBuffer
	{
		public readonly Byte[] Datas;
		public readonly int Size;
		public int Offset;
		public int Length;

		public HttpBuffer(int Size)
		{ this.Datas = new byte[Size]; this.Size = Size; }
	}

}
