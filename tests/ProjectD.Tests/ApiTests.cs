using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>
	/// JSON-RPC calls through ApiManager, its ApiServerConnector and HttpConnector, to a loopback
	/// server that answers each method as the test sets it.
	/// </summary>
	public class ApiTests : IDisposable
	{
		private readonly TestEngine _engine = new TestEngine();
		private readonly HttpListener _listener = new HttpListener();
		/// <summary>
		/// Keyed by JSON-RPC method name, holding the HTTP status and the body to send; every
		/// method a test calls must be answered here first.
		/// </summary>
		private readonly Dictionary<string, KeyValuePair<int, string>> _answers = new Dictionary<string, KeyValuePair<int, string>>();
		/// <summary>
		/// Each entry is the request path, a space, then the raw body, in arrival order; it is
		/// shared with the serve loop under the _answers lock.
		/// </summary>
		private readonly List<string> _received = new List<string>();
		private readonly string _baseUrl;

		public ApiTests()
		{
			int port = TestEngine.FreePort();
			_baseUrl = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(_baseUrl);
			_listener.Start();
			// Not awaited: the loop runs on the thread pool for the life of the listener.
			Task.Run(_Serve);

			// The api url setting points at the loopback server; the client takes it over as
			// OutGameAppController._SelectServer does.
			AppConfig appConfig = StaticSingleton<AppConfig>.CreateInstance();
			appConfig.ApiServerUrl = _baseUrl + "rpc";
			// Set from the config value, so both point at the "/rpc" path of the loopback server.
			BehaviourSingleton<ApiManager>.Instance.DefaultServerUrl = appConfig.ApiServerUrl;
		}

		public void Dispose()
		{
			_listener.Close();
			_engine.Dispose();
		}

		private async Task _Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception)
				{
					// Once Dispose closes the listener, GetContextAsync throws, and returning here
					// ends the loop.
					return;
				}

				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				// Only the "method" property picks the answer; the rest of the body is just
				// recorded.
				string method = JsonDocument.Parse(body).RootElement.GetProperty("method").GetString();
				KeyValuePair<int, string> answer;
				lock (_answers)
				{
					// Recorded under the same lock _Answer takes, because tests set answers and
					// read _received from another thread.
					_received.Add(context.Request.Url.AbsolutePath + " " + body);
					answer = _answers[method];
				}

				context.Response.StatusCode = answer.Key;
				byte[] bytes = Encoding.UTF8.GetBytes(answer.Value);
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		private void _Answer(string method, int status, string body)
		{
			lock (_answers)
			{
				_answers[method] = new KeyValuePair<int, string>(status, body);
			}
		}

		[Fact]
		public void AnsweredCallReachesCallbackAndSessionThenFollowsTokenAndRedirect()
		{
			// The result carries the gold, an auth token and a redirect_url rpc that names the
			// "/rpc2" path.
			_Answer("user.get", 200,
				"{\"jsonrpc\": \"2.0\", \"id\": 0, \"result\": {" +
				"\"data\": {\"gold\": 120, \"auth_token\": \"tok-1\"}," +
				"\"rpc\": [{\"method\": \"redirect_url\", \"params\": {\"url\": \"" + _baseUrl + "rpc2\"}}]}}");
			_Answer("user.buy", 200,
				"{\"jsonrpc\": \"2.0\", \"id\": 0, \"result\": {\"data\": {\"gold\": 20}, \"rpc\": []}}");

			var sessionGold = new List<long>();
			// Collects each new gold value that a call's data passes into the session.
			ApiManager.RegisterToSession((previous, changed) => sessionGold.Add(Convert.ToInt64(changed["gold"])), "gold");

			Dictionary<string, object> result = null;
			BehaviourSingleton<ApiManager>.Instance.CallApi("user.get", new Dictionary<string, object> { { "user", "u1" } },
				data => result = data,
				(code, message, param) => Assert.Fail("user.get failed: " + code + " " + message));
			Assert.True(Engine.RunUntilIdle());

			Assert.NotNull(result);
			Assert.Equal(120L, Convert.ToInt64(result["gold"]));
			Assert.Equal(new[] { 120L }, sessionGold);
			Assert.False(BehaviourSingleton<ApiManager>.Instance.AuthTokenNotReady);

			// The next call carries the token given and goes to the url the redirect named.
			bool bought = false;
			BehaviourSingleton<ApiManager>.Instance.CallApi("user.buy", null,
				data => bought = true,
				(code, message, param) => Assert.Fail("user.buy failed: " + code + " " + message));
			Assert.True(Engine.RunUntilIdle());

			Assert.True(bought);
			Assert.Equal(new[] { 120L, 20L }, sessionGold);
			Assert.StartsWith("/rpc ", _received[0]);
			// Substring(5) drops the leading "/rpc " and leaves the JSON body.
			Assert.Equal("u1", JsonDocument.Parse(_received[0].Substring(5)).RootElement.GetProperty("params").GetProperty("user").GetString());
			Assert.StartsWith("/rpc2 ", _received[1]);
			// Substring(6) drops the leading "/rpc2 ".
			JsonElement sent = JsonDocument.Parse(_received[1].Substring(6)).RootElement;
			Assert.Equal("2.0", sent.GetProperty("jsonrpc").GetString());
			Assert.Equal("user.buy", sent.GetProperty("method").GetString());
			Assert.Equal("tok-1", sent.GetProperty("params").GetProperty("auth_token").GetString());
			Assert.Empty(Engine.Errors);
		}

		[Fact]
		public void FailedCallsReportTheConnectorsCodes()
		{
			_Answer("http.error", 500, "oops");
			_Answer("not.json", 200, "<html>maintenance</html>");
			_Answer("rpc.error", 200, "{\"jsonrpc\": \"2.0\", \"id\": 0, \"error\": {\"code\": 403, \"message\": \"banned\"}}");

			// Counts session updates for gold; none of the three calls below should cause one.
			var sessionChanges = 0;
			ApiManager.RegisterToSession((previous, changed) => sessionChanges++, "gold");

			var failures = new Dictionary<string, KeyValuePair<int, string>>();
			foreach (string method in new[] { "http.error", "not.json", "rpc.error" })
			{
				// Copied into a local for the callbacks, which key their results by this name.
				string name = method;
				BehaviourSingleton<ApiManager>.Instance.CallApi(name, null,
					data => Assert.Fail(name + " answered"),
					(code, message, param) => failures[name] = new KeyValuePair<int, string>(code, message));
			}
			Assert.True(Engine.RunUntilIdle());

			// HTTP error: code 1 with WWW's error text; a body that doesn't decode: code 2; a
			// JSON-RPC error object: its own code and message.
			Assert.Equal(3, failures.Count);
			Assert.Equal(1, failures["http.error"].Key);
			Assert.Contains("500", failures["http.error"].Value);
			Assert.Equal(new KeyValuePair<int, string>(2, "Json Decode Failed."), failures["not.json"]);
			Assert.Equal(new KeyValuePair<int, string>(403, "banned"), failures["rpc.error"]);
			Assert.Equal(0, sessionChanges);
			// No call here returned a token, so the token is still not ready.
			Assert.True(BehaviourSingleton<ApiManager>.Instance.AuthTokenNotReady);
		}
	}
}
