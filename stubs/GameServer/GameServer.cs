// Stand-in for the tactics game's JSON-RPC game server (the real one can't be had): an HTTP server on
// 127.0.0.1 that keeps its players' state in a JSON file under the data folder and does each method's
// work on that state.
//   POST (any path)  a JSON-RPC call {"jsonrpc","method","id","params"} or a batch (a JSON array of them);
//                    each answer is {"jsonrpc","id","result":{"rpc":[...],"data":{...}}}, or
//                    {"jsonrpc","id","error":{"code","message"}} with the codes the client knows.
//   GET /res/proto   the table archive: the files of Resources/Text/Tables/Offline_Tables and
//                    Resources/version.json, zipped.
// The methods are the [Rpc("name")] methods of this partial class, one file per area
// (LoginMethods.cs, LobbyMethods.cs, BattleMethods.cs, ...): the table of them is found by reflection.
// A method reads call.Params, works on call.Player (the signed-in player's state, a JsonObject) and
// returns the answer's data (call.Session(keys) copies session keys of the player into it); it fails
// with throw new RpcError(code, message).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace ProjectD.GameServer
{
	/// <summary>Marks a method of GameServer as the handler of a JSON-RPC method.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class RpcAttribute : Attribute
	{
		public readonly string Name;

		/// <summary>False for the methods that come before sign-in (no auth_token needed).</summary>
		public bool NeedsAuth = true;

		public RpcAttribute(string name)
		{
			Name = name;
		}
	}

	/// <summary>An error answer: {"error":{"code","message"}}.</summary>
	public class RpcError : Exception
	{
		public readonly int Code;

		public RpcError(int code, string message) : base(message)
		{
			Code = code;
		}
	}

	/// <summary>One method call: its params, the server and (for methods that need auth) the player.</summary>
	public class RpcCall
	{
		public GameServer Server;
		public JsonObject Params;
		public JsonObject Player;

		/// <summary>A param as a string, or null.</summary>
		public string Str(string name)
		{
			JsonNode node = Params[name];
			return node == null ? null : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
		}

		/// <summary>A param as a whole number, or the default.</summary>
		public long Long(string name, long fallback = 0)
		{
			JsonNode node = Params[name];
			if (node == null)
				return fallback;
			if (node.GetValueKind() == JsonValueKind.Number)
				return (long)GameServer.Number(Params, name, fallback);
			long value;
			return long.TryParse(node.ToString(), out value) ? value : fallback;
		}

		/// <summary>Answer data holding a copy of the player's session keys.</summary>
		public JsonObject Session(params string[] keys)
		{
			var data = new JsonObject();
			foreach (string key in keys)
				data[key] = Player[key] == null ? null : Player[key].DeepClone();
			return data;
		}
	}

	public partial class GameServer : IDisposable
	{
		public const int ErrorParse = -32700;
		public const int ErrorMethodNotFound = -32601;
		public const int ErrorInvalidParams = -32602;
		public const int ErrorInternal = -32603;
		/// <summary>No player for the token (sign-in or auth); the client restarts on it.</summary>
		public const int ErrorRestart = -32099;
		/// <summary>The client's proto_ver is not the archive served: the client downloads it.</summary>
		public const int ErrorProtoVersion = -32063;
		/// <summary>Over a count the player has left (the client's code for the AP charges left, shown as an alert).</summary>
		public const int ErrorAlert = -32071;

		private delegate JsonNode Handler(RpcCall call);

		private static Dictionary<string, KeyValuePair<RpcAttribute, Handler>> s_Methods;

		private readonly object _lock = new object();
		private readonly string _stateFile;
		private readonly string _resourcesDir;
		private HttpListener _listener;
		private Thread _thread;

		/// <summary>The whole state: {"players": {signin_token: player}, "auth": {auth_token: signin_token}}.</summary>
		private JsonObject _state;

		/// <summary>The zipped tables served at /res/proto, and their proto_ver.</summary>
		private byte[] _archive;

		public int Port { get; private set; }

		/// <summary>Where each call and its outcome are logged (the host prints them); null logs nothing.</summary>
		public Action<string> Log;

		public string BaseUrl
		{
			get { return "http://127.0.0.1:" + Port + "/"; }
		}

		/// <summary>The state lives in DATAFOLDER/game_server.json; the tables come from RESOURCESDIR.</summary>
		public GameServer(string dataFolder, string resourcesDir)
		{
			Directory.CreateDirectory(dataFolder);
			_stateFile = Path.Combine(dataFolder, "game_server.json");
			_resourcesDir = resourcesDir;
			_state = File.Exists(_stateFile) ? JsonNode.Parse(File.ReadAllText(_stateFile)) as JsonObject : null;
			if (_state == null)
				_state = new JsonObject { ["players"] = new JsonObject(), ["auth"] = new JsonObject() };
			_archive = BuildArchive();
		}

		/// <summary>Starts listening on http://127.0.0.1:PORT/.</summary>
		public void Start(int port)
		{
			Port = port;
			_listener = new HttpListener();
			_listener.Prefixes.Add(BaseUrl);
			_listener.Start();
			_thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
			_thread.Start();
		}

		public void Dispose()
		{
			if (_listener == null)
				return;
			_listener.Close();
			_listener = null;
		}

		private void Serve()
		{
			HttpListener listener = _listener;
			while (listener != null && listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			byte[] body;
			string contentType = "application/json";
			if (context.Request.HttpMethod == "GET")
			{
				body = _archive;
				contentType = "application/zip";
			}
			else
			{
				string request;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					request = reader.ReadToEnd();
				body = Encoding.UTF8.GetBytes(Handle(request));
			}
			try
			{
				context.Response.ContentType = contentType;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is IOException)
			{
			}
		}

		/// <summary>Answers a request body (one call or a batch) with the response body.</summary>
		public string Handle(string requestBody)
		{
			JsonNode request;
			try
			{
				request = JsonNode.Parse(requestBody);
			}
			catch (JsonException e)
			{
				return ErrorAnswer(null, ErrorParse, e.Message).ToJsonString();
			}
			lock (_lock)
			{
				JsonNode answer;
				if (request is JsonArray)
				{
					var answers = new JsonArray();
					foreach (JsonNode each in (JsonArray)request)
						answers.Add(HandleOne(each as JsonObject));
					answer = answers;
				}
				else
				{
					answer = HandleOne(request as JsonObject);
				}
				Save();
				return answer.ToJsonString();
			}
		}

		private JsonObject HandleOne(JsonObject request)
		{
			// The client maps "id" into a string field.
			JsonNode id = request == null || request["id"] == null ? null : JsonValue.Create(request["id"].ToString());
			string method = request == null || request["method"] == null ? null : request["method"].ToString();
			KeyValuePair<RpcAttribute, Handler> entry;
			if (method == null || !Methods().TryGetValue(method, out entry))
				return ErrorAnswer(id, ErrorMethodNotFound, "method not found: " + method);
			var call = new RpcCall
			{
				Server = this,
				Params = request["params"] as JsonObject ?? new JsonObject(),
			};
			try
			{
				if (entry.Key.NeedsAuth)
					call.Player = PlayerByAuthToken(call.Str("auth_token"));
				JsonNode data;
				try
				{
					data = entry.Value(call) ?? new JsonObject();
				}
				catch (TargetInvocationException e) when (e.InnerException is RpcError)
				{
					throw e.InnerException;
				}
				if (Log != null)
					Log("server: " + method + " ok");
				var result = new JsonObject { ["rpc"] = new JsonArray(), ["data"] = data };
				return new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result };
			}
			catch (RpcError e)
			{
				if (Log != null)
					Log("server: " + method + " error " + e.Code + " " + e.Message);
				return ErrorAnswer(id, e.Code, e.Message);
			}
			catch (TargetInvocationException e) when (!(e.InnerException is RpcError))
			{
				if (Log != null)
					Log("server: " + method + " failed: " + e.InnerException);
				return ErrorAnswer(id, ErrorInternal, e.InnerException.Message);
			}
		}

		private static JsonObject ErrorAnswer(JsonNode id, int code, string message)
		{
			var error = new JsonObject { ["code"] = code, ["message"] = message };
			return new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["error"] = error };
		}

		private static Dictionary<string, KeyValuePair<RpcAttribute, Handler>> Methods()
		{
			if (s_Methods != null)
				return s_Methods;
			var methods = new Dictionary<string, KeyValuePair<RpcAttribute, Handler>>();
			foreach (MethodInfo info in typeof(GameServer).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				var rpc = info.GetCustomAttribute<RpcAttribute>();
				if (rpc != null)
					methods[rpc.Name] = new KeyValuePair<RpcAttribute, Handler>(rpc, call => (JsonNode)info.Invoke(info.IsStatic ? null : call.Server, new object[] { call }));
			}
			return s_Methods = methods;
		}

		#region State
		private JsonObject Players
		{
			get { return (JsonObject)_state["players"]; }
		}

		private JsonObject AuthTokens
		{
			get { return (JsonObject)_state["auth"]; }
		}

		/// <summary>The player a signin_token names, or null.</summary>
		public JsonObject PlayerBySigninToken(string signinToken)
		{
			return signinToken == null ? null : Players[signinToken] as JsonObject;
		}

		/// <summary>The player an auth_token names; ErrorRestart when there is none.</summary>
		protected JsonObject PlayerByAuthToken(string authToken)
		{
			JsonNode signinToken = authToken == null ? null : AuthTokens[authToken];
			JsonObject player = signinToken == null ? null : PlayerBySigninToken(signinToken.ToString());
			if (player == null)
				throw new RpcError(ErrorRestart, "not signed in");
			return player;
		}

		protected void AddPlayer(string signinToken, JsonObject player)
		{
			Players[signinToken] = player;
		}

		/// <summary>A fresh auth_token for the player that signinToken names.</summary>
		protected string NewAuthToken(string signinToken)
		{
			string authToken = Guid.NewGuid().ToString("N");
			AuthTokens[authToken] = signinToken;
			return authToken;
		}

		private void Save()
		{
			string temp = _stateFile + ".tmp";
			File.WriteAllText(temp, _state.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
			File.Move(temp, _stateFile, true);
		}
		#endregion

		#region Tables
		/// <summary>The folder of the tactics tables inside the Resources folder.</summary>
		public string TablesDir
		{
			get { return Path.Combine(_resourcesDir, "Text", "Tables", "Offline_Tables"); }
		}

		private readonly Dictionary<string, JsonNode> _tables = new Dictionary<string, JsonNode>();

		/// <summary>A table file (e.g. "character_table.json") parsed, or null when there is none.</summary>
		public JsonNode Table(string fileName)
		{
			JsonNode table;
			if (!_tables.TryGetValue(fileName, out table))
			{
				string file = Path.Combine(TablesDir, fileName);
				table = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
				_tables[fileName] = table;
			}
			return table;
		}
		#endregion
	}
}
