using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.HttpUtil
{
	/// <summary>
	/// Posts a request body over WWW in a coroutine and answers on the frame loop with the response
	/// text, or with the error text when the request or the server failed.
	/// </summary>
	public class HttpConnector : MonoBehaviour
	{
		public delegate void OnResponse(string data);
		public delegate void OnFailed(string error);

		/// <summary>
		/// Several requests may be in flight at once; each answers through its own callbacks.
		/// </summary>
		public void LoadUrl(string url, byte[] body, Dictionary<string, string> headers, OnResponse onResponse, OnFailed onFailed)
		{
			StartCoroutine(_LoadUrl(url, body, headers, onResponse, onFailed));
		}

		private IEnumerator _LoadUrl(string url, byte[] body, Dictionary<string, string> headers, OnResponse onResponse, OnFailed onFailed)
		{
			WWW www = new WWW(url, body, headers);
			yield return www;

			// A transport failure or an error status both end in onFailed with WWW's error text;
			// only a successful response hands its body to onResponse.
			if (!string.IsNullOrEmpty(www.error))
			{
				onFailed(www.error);
				yield break;
			}

			onResponse(www.text);
		}
	}
}
