/*
 * Sends JSON request bodies through an HttpConnector and turns replies into ApiResponseProto
 * results or ApiErrorResponse failures. _OnInit finds or adds the connector on the same
 * GameObject, so CallApi and BatchCallApi need initialization to have run first. Each call
 * serializes its dictionary or list with MiniJson, UTF-8 encodes it and sends it with the shared
 * JSON Content-Type header. Transport errors become code 1 failures and undecodable replies become
 * code 2, while a decoded reply carrying an Error is handed to onFailed unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Telreto.ObjectMapper;
using Telreto.ProjectD.HttpUtil;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Api {
	public class ApiServerConnector : BaseBehaviour {
		// NET 모듈
		private HttpConnector _httpConnector;
		private readonly Dictionary<string, string> _headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };

		// 초기화
		protected override void _OnInit() {
			// HTTP
			_httpConnector = GetComponent<HttpConnector>();
			// Reuses an HttpConnector already on this GameObject instead of adding a second one.
			if (_httpConnector != null) {
				return;
			}
			_httpConnector = gameObject.AddComponent<HttpConnector>();
		}

		// API 호출
		public void CallApi(string url, Dictionary<string, object> request, OnResponse onResponse, OnFailed onFailed) {
			// A null request is still sent, as an empty JSON object; BatchCallApi instead returns
			// without sending anything on null.
			if (request == null) {
				request = new Dictionary<string, object>();
			}

			var body = MiniJson.Serialize(request);
			var requestData = Encoding.UTF8.GetBytes(body);

			var apiCallTime = DateTime.Now;
			var callback = _MakeOnResponseCallback(apiCallTime, onResponse, onFailed);
			var error = _MakeOnFailedCallback(apiCallTime, onFailed);
			_httpConnector.LoadUrl(url, requestData, _headers, callback, error);
		}

		/// <summary>
		/// The order of checks matters: a null deserialization is reported as code 2 before Error
		/// is read, and onResponse fires only when the reply has no Error. A null callback is
		/// skipped.
		/// </summary>
		private HttpConnector.OnResponse _MakeOnResponseCallback(DateTime apiCallTime, OnResponse onResponse, OnFailed onFailed) {
			return data => {
				ApiResponseProto response = JsonObjectMapper.Deserialize<ApiResponseProto>(data);
				if (response == null) {
					var failedResponse = new ApiErrorResponse() {
						Code = 2,
						Message = "Json Decode Failed.",
					};
					if (onFailed != null) {
						onFailed.Invoke(failedResponse);
					}
					return;
				}
				if (response.Error != null) {
					if (onFailed != null) {
						onFailed.Invoke(response.Error);
					}
					return;
				}
				if (onResponse != null) {
					onResponse.Invoke(response);
				}
			};
		}
		private HttpConnector.OnFailed _MakeOnFailedCallback(DateTime apiCallTime, OnFailed onFailed) {
			return error => {
				var commonReponse = new ApiErrorResponse() {
					Code = 1,
					Message = error,
				};
				if (onFailed != null) {
					onFailed.Invoke(commonReponse);
				}
			};
		}

		/// <summary>
		/// A null list returns at once and neither callback runs. The reply must decode as a JSON
		/// array; Error fields of individual items are not checked here, so onResponse receives
		/// every item.
		/// </summary>
		public void BatchCallApi(string url, List<object> requests, OnMultyResponse onResponse, OnFailed onFailed) {
			if (requests == null) {
				return;
			}
			var body = MiniJson.Serialize(requests);
			var requestData = Encoding.UTF8.GetBytes(body);

			DateTime now = DateTime.Now;
			HttpConnector.OnFailed error = _MakeOnFailedCallback(now, onFailed);
			_httpConnector.LoadUrl(url, requestData, _headers, data => {
				List<ApiResponseProto> response = JsonObjectMapper.Deserialize<List<ApiResponseProto>>(data);
				if (response == null) {
					var failedResponse = new ApiErrorResponse() {
						Code = 2,
						Message = "Json Decode Failed.",
					};
					if (onFailed != null) {
						onFailed.Invoke(failedResponse);
					}
					return;
				}
				if (onResponse != null) {
					onResponse.Invoke(response);
				}
			}, error);
		}

		public delegate void OnResponse(ApiResponseProto response);
		public delegate void OnMultyResponse(List<ApiResponseProto> response);
		public delegate void OnFailed(ApiErrorResponse commonResponse);
	}








}
