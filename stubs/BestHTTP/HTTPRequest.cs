// Stands in for BestHTTP's HTTPRequest. Send() really sends the request through System.Net.Http on a
// background task; the callbacks run on the frame loop, as BestHTTP calls back from its per-frame
// update: for a streamed request, each batch of received fragments with State Processing, then the
// end (Finished, Error or TimedOut). The request counts as in flight for the engine stand-in until
// then, as WWW does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace BestHTTP
{
	public class HTTPRequest
	{
		// BestHTTP hands a streamed body on in fragments of this size.
		private const int StreamFragmentSize = 4 * 1024;

		private static readonly HttpClient _client = new HttpClient();

		private readonly Uri _uri;
		private readonly OnRequestFinishedDelegate _callback;
		private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly object _processingLock = new object();
		private bool _isProcessingCallbackPending;

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
		{
			_uri = uri;
			_callback = callback;
			State = HTTPRequestStates.Initial;
		}

		public HTTPRequestStates State { get; private set; }

		public Exception Exception { get; private set; }

		public bool UseStreaming { get; set; }

		/// <summary>
		/// BestHTTP's own response cache is off; this stand-in keeps no cache at all.
		/// </summary>
		public bool DisableCache { get; set; }

		public void SetHeader(string name, string value)
		{
			_headers[name] = value;
		}

		/// <summary>
		/// Asks for the bytes from firstBytePos to the end.
		/// </summary>
		public void SetRangeHeader(int firstBytePos)
		{
			SetHeader("Range", string.Format("bytes={0}-", firstBytePos));
		}

		public HTTPRequest Send()
		{
			State = HTTPRequestStates.Queued;
			Task<Action> task = Task.Run(_SendAsync);
			Engine.TrackRequest(task, () => task.Result());
			return this;
		}

		/// <summary>
		/// Runs off the frame loop; what it returns calls back on the frame loop.
		/// </summary>
		private async Task<Action> _SendAsync()
		{
			HTTPResponse response;
			try
			{
				using (var message = new HttpRequestMessage(HttpMethod.Get, _uri))
				{
					foreach (var header in _headers)
					{
						message.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}

					using (HttpResponseMessage answer = await _client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
					{
						response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, _CollectHeaders(answer));
						using (Stream body = await answer.Content.ReadAsStreamAsync().ConfigureAwait(false))
						{
							if (UseStreaming && response.IsSuccess)
							{
								await _ReadStreamedAsync(body, response).ConfigureAwait(false);
							}
							else
							{
								var data = new MemoryStream();
								await body.CopyToAsync(data).ConfigureAwait(false);
								response.Data = data.ToArray();
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				bool timedOut = e is TaskCanceledException && e.InnerException is TimeoutException;
				return () =>
				{
					Exception = e;
					State = timedOut ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
					_Callback(null);
				};
			}

			return () =>
			{
				response.IsStreamingFinished = UseStreaming && response.IsSuccess;
				State = HTTPRequestStates.Finished;
				_Callback(response);
			};
		}

		private async Task _ReadStreamedAsync(Stream body, HTTPResponse response)
		{
			var buffer = new byte[StreamFragmentSize];
			int readCount;
			while ((readCount = await body.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
			{
				var fragment = new byte[readCount];
				Buffer.BlockCopy(buffer, 0, fragment, 0, readCount);
				response.AddStreamedFragment(fragment);

				// One Processing callback at a time hands on the fragments received so far; any that come
				// while it runs go with the next one, or with Finished.
				lock (_processingLock)
				{
					if (_isProcessingCallbackPending)
					{
						continue;
					}
					_isProcessingCallbackPending = true;
				}
				Engine.Post(() =>
				{
					State = HTTPRequestStates.Processing;
					_Callback(response);
					lock (_processingLock)
					{
						_isProcessingCallbackPending = false;
					}
				});
			}
		}

		private static Dictionary<string, List<string>> _CollectHeaders(HttpResponseMessage answer)
		{
			var headers = new Dictionary<string, List<string>>();
			foreach (var header in answer.Headers)
			{
				headers[header.Key.ToLowerInvariant()] = new List<string>(header.Value);
			}
			foreach (var header in answer.Content.Headers)
			{
				headers[header.Key.ToLowerInvariant()] = new List<string>(header.Value);
			}
			return headers;
		}

		private void _Callback(HTTPResponse response)
		{
			if (_callback != null)
			{
				_callback(this, response);
			}
		}
	}
}
