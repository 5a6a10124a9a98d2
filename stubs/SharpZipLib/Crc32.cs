// Stands in for ICSharpCode.SharpZipLib.Checksums.Crc32 of the SharpZipLib version the project was
// written against. The SharpZipLib package moved Crc32 to ICSharpCode.SharpZipLib.Checksum and took
// Update(byte[], int, int) away, so this shim keeps the old name and hands the work on to it.
using System;

namespace ICSharpCode.SharpZipLib.Checksums
{
	public class Crc32
	{
		private readonly ICSharpCode.SharpZipLib.Checksum.Crc32 _crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

		public long Value
		{
			get { return _crc.Value; }
		}

		public void Update(byte[] buffer, int offset, int count)
		{
			_crc.Update(new ArraySegment<byte>(buffer, offset, count));
		}
	}
}
