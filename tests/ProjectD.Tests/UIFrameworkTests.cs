/*
 * Runs the UI framework end to end inside a TestEngine that each test instance creates and
 * disposes, with JSON written to resource paths supplying the HUD prefab and the text table. The
 * tests open and bind windows by widget name, drive MRTweener fades frame by frame, post, pump and
 * raise events on the three event managers, and look up localized text. The current text locale is
 * process-wide state set through TextProto, so the locale test switches back to English before it
 * returns.
 */
using System;
using System.Collections.Generic;
using Telreto;
using Telreto.ProjectD;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Parsers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ProjectD.Tests
{
	/// <summary>
	/// The UI framework as the game joins it: windows opened by WindowManager and bound to models
	/// through their widget names, MRTweener fades, the three event managers and the text lookup.
	/// </summary>
	public class UIFrameworkTests : IDisposable
	{
		/// <summary>
		/// Two rows with one column per locale; Format.CurMax keeps {0} and {1} placeholders so
		/// GetText can be checked both with and without arguments.
		/// </summary>
		private const string TEXT_TABLE = @"{
			""texts"": [
				{ ""text_id"": ""Format.CurMax"", ""ko_KR"": ""{0}/{1}"", ""en_US"": ""{0} of {1}"" },
				{ ""text_id"": ""Hud.Best.Title"", ""ko_KR"": ""최고"", ""en_US"": ""Best"" }
			],
			""random_pick_texts"": []
		}";

		/// <summary>
		/// Children are named TYPE:Model.Attr, and BindDocument matches that name format against
		/// the document name "_ExpModel".
		/// </summary>
		private const string GAME_INFO_HUD = @"{
			""name"": ""GameInfoHUD"",
			""components"": [{ ""type"": ""UIPanel"" }],
			""children"": [
				{ ""name"": ""LABEL:_ExpModel.LevelNum"", ""components"": [{ ""type"": ""UILabel"", ""fields"": { ""text"": ""-"" } }] },
				{ ""name"": ""PROGRESS:_ExpModel.ExpGauge"", ""components"": [{ ""type"": ""UIProgressBar"" }] }
			]
		}";

		/// <summary>
		/// xUnit builds a new class instance for each test, so every test gets a fresh engine that
		/// Dispose releases.
		/// </summary>
		private readonly TestEngine _engine = new TestEngine();

		public void Dispose()
		{
			_engine.Dispose();
		}

		/// <summary>
		/// Parenting under the view matters because window binding looks for widgets among the
		/// view's children.
		/// </summary>
		private static T _AddChild<T>(GameObject parent, string name) where T : Component
		{
			var child = new GameObject(name);
			child.transform.parent = parent.transform;
			return child.AddComponent<T>();
		}

		[Fact]
		public void HudOpenedByWindowManagerShowsBoundModelAndFollowsItsExp()
		{
			// The resource is written with the .prefab extension, but TryOpenWindow is given the
			// same path without it.
			_engine.WriteResource("RunGame/UI/HUDs/GameInfoHUD.prefab", GAME_INFO_HUD);
			// What RunGameAppController has set up before it opens the HUD.
			StaticSingleton<AppConfig>.CreateInstance();
			StaticSingleton<RunGameTableManager>.CreateInstance();
			StaticSingleton<InGameStatistics>.CreateInstance();
			var uiRoot = new GameObject("UI Root");
			var windowManager = uiRoot.AddComponent<WindowManager>();
			var expModel = new RunGameExpModel();

			// As RunGameAppController opens its HUD and binds the run's exp model to it.
			RunGameInfoHUDController hud;
			Assert.True(windowManager.TryOpenWindow("RunGame/UI/HUDs/GameInfoHUD", out hud));
			hud.BindDocument("_ExpModel", expModel);

			UILabel levelLabel;
			UIProgressBar expGauge;
			// A view is found by the two parts of its name after the colon: the model name, then
			// the attribute.
			Assert.True(hud.TryFindFirstUIView("_ExpModel", "LevelNum", out levelLabel));
			Assert.True(hud.TryFindFirstUIView("_ExpModel", "ExpGauge", out expGauge));
			// Binding pushes current values at once: level 1 shows "1", the empty gauge shows 0,
			// and both widgets count as bound.
			Assert.Equal("1", levelLabel.text);
			Assert.Equal(0f, expGauge.value);
			Assert.Equal(2, expModel.BoundWidgetCount);

			// Level 1 needs 3 exp; the model climbs to it frame by frame as the app controller's
			// Update drives it, and its own syncs move the bound label and gauge.
			bool isLevelUp;
			int predictLevel;
			// Worked: 4 exp against the 3 that level 1 needs leaves 1 over, and the test expects a
			// gauge of 1/4 at level 2 once the climb settles.
			expModel.AddExpDelta(4f, out isLevelUp, out predictLevel);
			Assert.True(isLevelUp);
			for (int i = 0; i < 20; ++i)
			{
				Engine.Step();
				// Stepping first means Time.deltaTime holds the new frame's delta when the model
				// advances, as in the controller's Update.
				expModel.UpdateTime(Time.deltaTime);
			}

			Assert.Equal("2", levelLabel.text);
			Assert.Equal(1f / 4f, expGauge.value, 3);
			// Engine.Exceptions gathers exceptions thrown while stepping, so an empty list means
			// none of the model's syncs threw.
			Assert.Empty(Engine.Exceptions);
		}

		[Fact]
		public void OnlyWidgetsNamedTypeColonModelDotAttrAreBound()
		{
			_engine.WriteResource("RunGameText/text_table.json", TEXT_TABLE);
			// The locale is set before the tables load and bind, so the en_US column is what the
			// title widget receives.
			TextProto.SetTextType(LocaleCodeParser.Parse(SystemLanguage.English));
			StaticSingleton<RunGameTableManager>.CreateInstance().LoadTables();
			var textTable = StaticSingleton<RunGameTableManager>.Instance.RunGameTextTable;

			var view = new GameObject("Popup");
			view.AddComponent<UIPanel>();
			UILabel level = _AddChild<UILabel>(view, "LABEL:_ExpModel.LevelNum");
			// The attribute is everything after the first dot: here the text ID "Hud.Best.Title".
			UILabel title = _AddChild<UILabel>(view, "LABEL:Text.Hud.Best.Title");
			UILabel noColon = _AddChild<UILabel>(view, "LABEL_ExpModel.LevelNum");
			// "Label" differs from "LABEL" only in case, and the asserts show the type tag is
			// matched case-sensitively.
			UILabel unknownType = _AddChild<UILabel>(view, "Label:_ExpModel.LevelNum");
			foreach (UILabel label in new[] { level, title, noColon, unknownType })
				label.text = "-";

			// The WindowController is added directly rather than opened by WindowManager, and
			// BindDocument still reaches the child widgets.
			var window = view.AddComponent<WindowController>();
			var expModel = new RunGameExpModel();
			window.BindDocument("_ExpModel", expModel);
			// The document a started window binds to its "Text" widgets.
			window.BindDocument("Text", textTable);

			Assert.Equal("1", level.text);
			Assert.Equal("Best", title.text);
			// Both malformed names keep "-", and each document's count of 1 shows neither was
			// bound to anything.
			Assert.Equal("-", noColon.text);
			Assert.Equal("-", unknownType.text);
			Assert.Equal(1, expModel.BoundWidgetCount);
			Assert.Equal(1, textTable.BoundWidgetCount);
		}

		[Fact]
		public void FadeTweenFollowsItsEasingCurveToTheEndAndCallsOnFinishedEachPlay()
		{
			var popup = new GameObject("Popup");
			var panel = popup.AddComponent<UIPanel>();
			// Disabled, as a prefab would carry it; FindTweener must hand back this same instance,
			// which Assert.Same checks.
			var prefabTweener = popup.AddComponent<MRTweener>();
			prefabTweener.enabled = false;
			prefabTweener.easingType = MREasingType.SineEaseInOut;

			// As OutGameDialoguePopupController fades its panel in.
			MRTweener tweener = panel.FindTweener();
			Assert.Same(prefabTweener, tweener);
			int finishedCount = 0;
			// Clearing first means a handler left over from an earlier play cannot be counted.
			tweener.onFinished.Clear();
			EventDelegate.Add(tweener.onFinished, () => ++finishedCount);
			// Reset comes before the alpha range and duration are set, and PlayForward comes last.
			tweener.ResetToBeginning();
			tweener.SetTweenAlpha(0f, 1f);
			tweener.duration = 1f;
			tweener.PlayForward();

			// A third of the way in, the sine curve has covered a quarter of the fade.
			Engine.RunFrames(10);
			// Worked: 10 frames bring the factor to 1/3 of the 1 s duration; SineEaseInOut gives
			// (1 − cos(π/3))/2 = (1 − 0.5)/2 = 0.25 of the fade.
			Assert.Equal(1f / 3f, tweener.tweenFactor, 4);
			Assert.Equal(0.25f, panel.alpha, 4);
			Assert.Equal(0, finishedCount);

			// RunUntil reports whether the predicate held within 30 frames; the tweener disables
			// itself at the end, so enabled works as a finished flag.
			Assert.True(Engine.RunUntil(() => !tweener.enabled, 30));
			Assert.Equal(1f, panel.alpha);
			Assert.Equal(1f, tweener.tweenFactor);
			Assert.Equal(1, finishedCount);

			// Five more frames after the end leave the count at 1, so onFinished fires once per
			// play.
			Engine.RunFrames(5);
			Assert.Equal(1, finishedCount);

			// Replayed as a fade-out, the same tweener keeps its onFinished for the next play.
			tweener.ResetToBeginning();
			tweener.SetTweenAlpha(1f, 0f);
			tweener.PlayForward();
			Engine.RunFrames(10);
			// The duration of 1 s carries over from the first play; a quarter of the fade from 1
			// to 0 leaves 1 − 0.25 = 0.75.
			Assert.Equal(0.75f, panel.alpha, 4);
			Assert.True(Engine.RunUntil(() => !tweener.enabled, 30));
			Assert.Equal(0f, panel.alpha);
			// A count of 2 shows that the handler added before the first play is still attached.
			Assert.Equal(2, finishedCount);
		}

		[Fact]
		public void EventManagersDispatchPostedEventsOnPumpAndRaisedEventsAtOnce()
		{
			var calls = new List<string>();

			// The delegate is kept in a variable so that exactly this reference can be
			// unregistered later.
			EventManager.EventDelegate<ApiCallStartEvent> onApiStart = e => calls.Add("ApiStart:" + e.ApiName);
			EventManager.RegisterEvent(onApiStart);
			// Handlers registered for a base type also receive derived events, as the "Base:" and
			// "Object:" entries show.
			EventManager.RegisterEvent<BaseEvent>(e => calls.Add("Base:" + e.GetType().Name));
			ObjectEventManager.RegisterEvent<SoundPlayObjectEvent>(e => calls.Add("Sound:" + e.SoundID));
			ObjectEventManager.RegisterEvent<ObjectEvent>(e => calls.Add("Object:" + e.GetType().Name));
			WindowEventManager.RegisterEvent<InGameLoadFadeOutWindowEvent>(e => calls.Add("FadeOut"));
			WindowEventManager.RegisterEvent<WindowEvent>(e => calls.Add("Window:" + e.GetType().Name));

			var eventManager = BehaviourSingleton<EventManager>.Instance;
			var objectEventManager = BehaviourSingleton<ObjectEventManager>.Instance;
			var windowEventManager = BehaviourSingleton<WindowEventManager>.Instance;
			eventManager.PostEvent(new ApiCallStartEvent("user.get"));
			eventManager.PostEvent(new ApiCallEndEvent("user.get"));
			objectEventManager.PostEvent(new SoundPlayObjectEvent("click"));
			objectEventManager.PostEvent(new SceneLoadCompleteObjectEvent("InGame"));
			windowEventManager.PostEvent(new InGameLoadFadeOutWindowEvent());
			windowEventManager.PostEvent(new InGameLoadCompleteWindowEvent());
			// PostEvent only queues, and nothing runs until PumpEvents.
			Assert.Empty(calls);

			// One event a queue per pump: each reaches its own type's handler and the base type's.
			Assert.True(eventManager.PumpEvents(1));
			Assert.True(objectEventManager.PumpEvents(1));
			Assert.True(windowEventManager.PumpEvents(1));
			// The sort fixes the order for comparison, because neither the order across managers
			// nor the order between handlers of one event is asserted.
			Assert.Equal(new[] {
				"ApiStart:user.get", "Base:ApiCallStartEvent", "FadeOut",
				"Object:SoundPlayObjectEvent", "Sound:click", "Window:InGameLoadFadeOutWindowEvent",
			}, _Sorted(calls));

			calls.Clear();
			Assert.True(eventManager.PumpEvents(5));
			Assert.True(objectEventManager.PumpEvents(5));
			Assert.True(windowEventManager.PumpEvents(5));
			Assert.Equal(new[] { "Base:ApiCallEndEvent", "Object:SceneLoadCompleteObjectEvent", "Window:InGameLoadCompleteWindowEvent" }, _Sorted(calls));
			Assert.False(eventManager.PumpEvents(5));
			Assert.False(objectEventManager.PumpEvents(5));
			Assert.False(windowEventManager.PumpEvents(5));

			// Raised events skip the queue; an unregistered handler no longer hears its type.
			calls.Clear();
			EventManager.UnregisterEvent(onApiStart);
			// With its own handler removed, ApiCallStartEvent reaches only the base-type handler.
			EventManager.RaiseEvent(new ApiCallStartEvent("user.buy"));
			ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent("close"));
			WindowEventManager.RaiseEvent(new InGameLoadFadeOutWindowEvent());
			Assert.Equal(new[] { "Base:ApiCallStartEvent", "FadeOut", "Object:SoundPlayObjectEvent", "Sound:close", "Window:InGameLoadFadeOutWindowEvent" }, _Sorted(calls));
		}

		[Fact]
		public void AHandlerMayUnregisterAnotherTypesLastHandlerWhileItsEventIsDispatched()
		{
			var calls = new List<string>();
			EventManager.EventDelegate<BaseEvent> onBase = e => calls.Add("Base");
			ObjectEventManager.EventDelegate<ObjectEvent> onObject = e => calls.Add("Object");
			WindowEventManager.EventDelegate<WindowEvent> onWindow = e => calls.Add("Window");
			// The derived-type handler is registered first and, while its event is being
			// dispatched, removes the only handler for the base type.
			EventManager.RegisterEvent<ApiCallStartEvent>(e => { calls.Add("ApiStart"); EventManager.UnregisterEvent(onBase); });
			EventManager.RegisterEvent(onBase);
			ObjectEventManager.RegisterEvent<SoundPlayObjectEvent>(e => { calls.Add("Sound"); ObjectEventManager.UnregisterEvent(onObject); });
			ObjectEventManager.RegisterEvent(onObject);
			WindowEventManager.RegisterEvent<InGameLoadFadeOutWindowEvent>(e => { calls.Add("FadeOut"); WindowEventManager.UnregisterEvent(onWindow); });
			WindowEventManager.RegisterEvent(onWindow);

			EventManager.RaiseEvent(new ApiCallStartEvent("user.get"));
			ObjectEventManager.RaiseEvent(new SoundPlayObjectEvent("click"));
			WindowEventManager.RaiseEvent(new InGameLoadFadeOutWindowEvent());
			// Compared unsorted: each raise runs at once in call order, and none of the removed
			// base handlers runs for the event that removed it.
			Assert.Equal(new[] { "ApiStart", "Sound", "FadeOut" }, calls);
			Assert.Empty(Engine.Exceptions);
		}

		[Fact]
		public void GetTextFillsArgumentsAndAnswersAMissingIdWithTheId()
		{
			_engine.WriteResource("RunGameText/text_table.json", TEXT_TABLE);
			TextProto.SetTextType(LocaleCodeParser.Parse(SystemLanguage.English));
			StaticSingleton<RunGameTableManager>.CreateInstance().LoadTables();

			// Worked: "{0} of {1}" with 3 and 5 gives "3 of 5".
			Assert.Equal("3 of 5", StringHelper.GetText("Format.CurMax", 3, 5));
			// Without arguments the placeholders stay, for callers that use the text as a format.
			Assert.Equal("{0} of {1}", StringHelper.GetText("Format.CurMax"));
			// A missing ID comes back as the ID itself, whether or not arguments are given.
			Assert.Equal("Possession.ApFormat", StringHelper.GetText("Possession.ApFormat"));
			Assert.Equal("Possession.ApFormat", StringHelper.GetText("Possession.ApFormat", 3, 5));

			TextProto.SetTextType(LocaleCodeParser.Parse(SystemLanguage.Korean));
			// The Korean column holds "{0}/{1}", so the same call gives "3/5"; the line after sets
			// the process-wide locale back to English.
			Assert.Equal("3/5", StringHelper.GetText("Format.CurMax", 3, 5));
			TextProto.SetTextType(LocaleCodeParser.Parse(SystemLanguage.English));
		}

		private static string[] _Sorted(List<string> calls)
		{
			// ToArray copies the list so the caller's list is not reordered, and the ordinal
			// comparer keeps the order independent of culture.
			string[] sorted = calls.ToArray();
			Array.Sort(sorted, StringComparer.Ordinal);
			return sorted;
		}
	}
}
