// The tactics lobby scene: a camera, the NGUI root with an empty panel for the lobby's menu tiles, the
// space the lobby map is cloned into, and the OutGameAppController that logs in and builds the lobby.
// The tactics scenes call the game server, so the host starts its stand-in (stubs/GameServer) first, on
// 127.0.0.1 at the port of config.json's api_url, keeping its state under the data folder.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Telreto.ProjectD.Content.Controllers;
using UnityEngine;
using UnityEngine.StandIn;

namespace ProjectD.Host.Scenes
{
	public static class OutGame
	{
		/// <summary>The scenes that call the game server.</summary>
		public static readonly string[] ServerScenes = { "OutGame", "InGameLoading", "InGame", "OutGameBridge", "ApiTest" };

		public static void Build()
		{
			SceneParts.MakeCamera();
			SceneParts.MakeHexConfig();
			var appController = new GameObject("OutGameAppController").AddComponent<OutGameAppController>();
			appController.UIRootWindowManager = SceneParts.MakeUIRoot();
			var menuPanel = new GameObject("MenuTemplatePanel");
			menuPanel.transform.parent = appController.UIRootWindowManager.transform;
			menuPanel.AddComponent<UIPanel>();
			var lobbyMapSpace = new GameObject("LobbyMapSpace");
			SceneParts.SetField(appController, "_MenuTemplatePanel", menuPanel.transform);
			SceneParts.SetField(appController, "_lobbyMapSpaceTransform", lobbyMapSpace.transform);
		}

		/// <summary>config.json's api_url: where the game server is.</summary>
		public static string ApiUrl()
		{
			string config = File.ReadAllText(Path.Combine(Engine.ResourcesPath, "Text", "Configs", "config.json"));
			return (string)JsonNode.Parse(config)["api_url"];
		}

		/// <summary>Starts the game server stand-in at the port of config.json's api_url.</summary>
		public static ProjectD.GameServer.GameServer StartServer()
		{
			var url = new Uri(ApiUrl());
			var server = new ProjectD.GameServer.GameServer(Engine.PersistentDataPath, Engine.ResourcesPath);
			server.Log = Console.Out.WriteLine;
			server.Start(url.Port);
			Console.Out.WriteLine("game server stand-in on " + server.BaseUrl);
			return server;
		}
	}
}
