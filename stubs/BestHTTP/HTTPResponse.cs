// Stands in for BestHTTP's HTTPResponse: the status, headers and body of an answer that the
// stand-in HTTPRequest got through System.Net.Http. A streamed request hands its body on in
// fragments (GetStreamedFragments); otherwise the whole body is in Data.
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		private readonly Dictionary<string, List<string>> _headers;
		private readonly object _fragmentLock = new object();
		private List<byte[]> _streamedFragments;

		internal HTTPResponse(int statusCode, string message, Dictionary<string, List<string>> headers)
		{
			StatusCode = statusCode;
			Message = message;
			_headers = headers;
		}

		public int StatusCode { get; private set; }

		public string Message { get; private set; }

		public bool IsSuccess
		{
			get { return StatusCode >= 200 && StatusCode < 300; }
		}

		internal byte[] Data { get; set; }

		public string DataAsText
		{
			get { return Data == null ? null : Encoding.UTF8.GetString(Data); }
		}

		public bool IsStreamingFinished { get; internal set; }

		/// <summary>
		/// Header names are matched without regard to case.
		/// </summary>
		public string GetFirstHeaderValue(string name)
		{
			List<string> values;
			if (_headers.TryGetValue(name.ToLowerInvariant(), out values) && values.Count > 0)
			{
				return values[0];
			}
			return null;
		}

		/// <summary>
		/// Reads "Content-Range: bytes first-last/length"; null when the header is missing or has
		/// no first byte and length.
		/// </summary>
		public HTTPRange GetRange()
		{
			string contentRange = GetFirstHeaderValue("content-range");
			if (contentRange == null)
			{
				return null;
			}

			string[] parts = contentRange.Split(new[] { ' ', '-', '/' }, System.StringSplitOptions.RemoveEmptyEntries);
			int firstBytePos;
			int contentLength;
			if (parts.Length != 4 || int.TryParse(parts[1], out firstBytePos) == false || int.TryParse(parts[3], out contentLength) == false)
			{
				return null;
			}
			return new HTTPRange(firstBytePos, contentLength);
		}

		/// <summary>
		/// The fragments received since the last call, oldest first; null when none came.
		/// </summary>
		public List<byte[]> GetStreamedFragments()
		{
			lock (_fragmentLock)
			{
				List<byte[]> fragments = _streamedFragments;
				_streamedFragments = null;
				return fragments;
			}
		}

		internal void AddStreamedFragment(byte[] fragment)
		{
			lock (_fragmentLock)
			{
				if (_streamedFragments == null)
				{
					_streamedFragments = new List<byte[]>();
				}
				_streamedFragments.Add(fragment);
			}
		}
	}
}
