// Stands in for BestHTTP's HTTPRange: the byte range a response's Content-Range header names.
namespace BestHTTP
{
	public class HTTPRange
	{
		internal HTTPRange(int firstBytePos, int contentLength)
		{
			FirstBytePos = firstBytePos;
			ContentLength = contentLength;
		}

		public int FirstBytePos { get; private set; }

		/// <summary>
		/// The whole resource's length, the number after the '/'.
		/// </summary>
		public int ContentLength { get; private set; }
	}
}
