// Stand-in for Unity's UnityEngine (5.x), part: WWW, a real HTTP request through System.Net.Http whose
// result is applied on the frame loop (at the start of a frame); a coroutine can yield it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class WWW
	{
		private static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false });

		private bool m_IsDone;
		private byte[] m_Bytes = new byte[0];
		private string m_Text;
		private string m_Error;

		/// <summary>A POST of postData (a GET when it is null) with the given request headers.</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request;
			try
			{
				request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
			}
			catch (Exception e) when (e is UriFormatException || e is InvalidOperationException || e is ArgumentException)
			{
				m_Error = e.Message;
				m_IsDone = true;
				return;
			}
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (request.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						request.Content.Headers.Remove(header.Key);
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
					else
						request.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			Task<Action> task = Send(request);
			Engine.TrackRequest(task, () => task.Result());
		}

		/// <summary>Runs off the frame loop; what it returns applies the result on the frame loop.</summary>
		private async Task<Action> Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					string error = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
					return () => Finish(body, error);
				}
			}
			catch (Exception e)
			{
				// Unity's WWW never throws: a failed request only sets error.
				string message = e.InnerException != null ? e.InnerException.Message : e.Message;
				return () => Finish(new byte[0], message);
			}
			finally
			{
				request.Dispose();
			}
		}

		private void Finish(byte[] body, string error)
		{
			m_Bytes = body;
			m_Error = error;
			m_IsDone = true;
		}

		public bool isDone { get { return m_IsDone; } }

		/// <summary>Null, or what went wrong (an HTTP status other than 2xx, or a failed connection).</summary>
		public string error { get { return m_Error; } }

		/// <summary>The body decoded as UTF-8.</summary>
		public string text
		{
			get
			{
				if (!m_IsDone)
					return "";
				if (m_Text == null)
					m_Text = new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF');
				return m_Text;
			}
		}
	}
}
