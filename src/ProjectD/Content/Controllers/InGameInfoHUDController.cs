/*
 * Runs the in-game info bar. On start it shows the battle title, resets the coin and box counters
 * and plays an intro that reveals the maximum wave and then the current wave. A wave moving
 * forward stores the wave in AppModel and replays the indicator, and collected drops raise the
 * coin or box counters. When the human team or every ally is defeated, the root tweens play to
 * hide the bar. Those tweens are reset and disabled at awake so they run only then.
 */
using System.Collections;

namespace Telreto.ProjectD.Content.Controllers
{
    public class InGameInfoHUDController : Framework.Controllers.WindowController
    {
		protected override Framework.Types.WindowType WindowType
		{
			get { return Framework.Types.WindowType.INGAME_HUD; }
		}

		UILabel _remainTime = null;

		/// <summary>
		/// Running totals for the current battle, reset to zero when the bar starts.
		/// </summary>
		int _boxCount = 0;
		int _coinCount = 0;

        protected override void _OnAwake()
        {
			// 트위너는 적절하게 비활성화 한다
			var tweeners = gameObject.GetComponents<Telreto.UI.MRTweener> ();

			foreach (var each in tweeners) {
				each.ResetToBeginning ();
				each.enabled = false;
			}
		}

		protected override void _OnEnable()
		{
			WindowEventManager.RegisterEvent<Content.Events.TeamDefeatedWindowEvent>(_OnTeamDefeated);
			WindowEventManager.RegisterEvent<Framework.Events.DropRemovedWindowEvent>(_OnDropRemoved);
			WindowEventManager.RegisterEvent<Framework.Events.WaveStateChangedWindowEvent>(_OnWaveStateChanged);
		}

		protected override void _OnDisable()
		{
			WindowEventManager.UnregisterEvent<Content.Events.TeamDefeatedWindowEvent>(_OnTeamDefeated);
			WindowEventManager.UnregisterEvent<Framework.Events.DropRemovedWindowEvent>(_OnDropRemoved);
			WindowEventManager.UnregisterEvent<Framework.Events.WaveStateChangedWindowEvent>(_OnWaveStateChanged);
		}

        protected override void _OnStartSucceeded()
        {
			if (this.TryFindFirstUIView ("_RemainTime", out _remainTime) == false)
			{
			}

			string battleID = Managers.ModelManager.Instance.AppModel.CurBattleID;
			Framework.Tables.BattleTable battleTable = Framework.Managers.TableManager.Instance.BattleTable;

			Framework.Protos.BattleProto battleProto;

			// With an unknown battle the title shows an error, and the counters and the intro are
			// skipped.
			if (battleTable.TryGetProto(battleID, out battleProto) == false)
			{
				SetLabel("_BattleTitle", "INVALID_BATTLE");
				return;
			}

			_coinCount = 0;
			SetLabel ("_CoinCount", _coinCount.ToString ());

			_boxCount = 0;
			SetLabel("_BoxCount", _boxCount.ToString());

			StartCoroutine (_AsyncInGameInfoHUDDirection (battleProto));
		}

		IEnumerator _AsyncInGameInfoHUDDirection(Framework.Protos.BattleProto battleProto)
		{
			ChangeWidgetEnable ("_CurWave", false);
			ChangeWidgetEnable ("_MaxWave", false);

			SetLabel("_BattleTitle", string.Empty);
			// The title is cleared first and filled in only when the coroutine resumes.
			yield return new UnityEngine.WaitForSeconds(0.0f);
			SetLabel ("_BattleTitle", battleProto.GetBattleTitle ());

			// The fallback is 1 of 3 waves; the maximum is replaced by the cached stage's wave
			// count when one loads.
			int curWave = 1;
			int maxWave = 3;

			Framework.Protos.StageProto cachedStageProto;

			if (Managers.ModelManager.Instance.AppModel.TryLoadCachedStageProto (out cachedStageProto)) {
				maxWave = cachedStageProto.WaveList.Count;
			}
				
			// MaxWave 부터 나타난다
			yield return new UnityEngine.WaitForSeconds (0.5f);

			yield return StartCoroutine (_AsyncWaveIndicatorUpdate (curWave, maxWave));
		}

		/// <summary>
		/// Reveals the maximum wave first and the current wave 0.25 s later; each label is enabled,
		/// set, and its tween restarted from the beginning.
		/// </summary>
		IEnumerator _AsyncWaveIndicatorUpdate(int curWave, int maxWave)
		{
			UILabel labelView;

			if (this.TryFindFirstUIView ("_MaxWave", out labelView)) {

				ChangeWidgetEnable ("_MaxWave", true);
				SetLabel ("_MaxWave", maxWave.ToString ());

				Telreto.UI.MRTweener tweenerCtrl = MRTweenerHelper.FindTweener (labelView);

				if (tweenerCtrl != null) {
					tweenerCtrl.ResetToBeginning ();
					tweenerCtrl.PlayForward ();
				}
			}

			// 0.25 초뒤에 Cur Wave
			yield return new UnityEngine.WaitForSeconds (0.25f);

			if (this.TryFindFirstUIView ("_CurWave", out labelView)) {

				ChangeWidgetEnable ("_CurWave", true);
				SetLabel ("_CurWave", curWave.ToString ());

				Telreto.UI.MRTweener tweenerCtrl = MRTweenerHelper.FindTweener (labelView);

				if (tweenerCtrl != null) {
					tweenerCtrl.ResetToBeginning ();
					tweenerCtrl.PlayForward ();
				}
			}
		}

		void _OnWaveStateChanged(Framework.Events.WaveStateChangedWindowEvent ev)
		{
			// Only the start of a wave move updates the indicator; other wave states are ignored.
			if (ev.WaveState.Equals (Framework.States.WaveState.MOVE_START) == false)
				return;

			Managers.ModelManager.Instance.AppModel.CurWaveCount = ev.CurrentWaveIndex;

			StartCoroutine (_AsyncWaveIndicatorUpdate (ev.CurrentWaveIndex, ev.MaxWaveIndex));
		}

		void _OnDropRemoved(Framework.Events.DropRemovedWindowEvent ev)
		{
			if (ev.DropModel == null)
				return;

			// Coin drops animate their counter; every other drop type counts as a box.
			bool isCoinDrop = (ev.DropModel.DropProto is Framework.Protos.CoinDropProto);

			if (isCoinDrop) {

				int prevCoinCount = _coinCount;

				_coinCount += ev.DropModel.DropAmount;

				UILabel coinCountLabel;

				if (this.TryFindFirstUIView ("_CoinCount", out coinCountLabel)) {

					Telreto.UI.MRTweener tweener = coinCountLabel.gameObject.GetComponent<Telreto.UI.MRTweener>();

					if (tweener == null) {
						// The tweener is added on first use and reused by later coin drops.
						tweener = coinCountLabel.gameObject.AddComponent<Telreto.UI.MRTweener> ();
					}

					tweener.ResetToBeginning ();
					// Counts up from the previous total to the new one; 10 coins plus a drop of 5
					// tweens the label from 10 to 15.
					tweener.SetTweenLabel (prevCoinCount, _coinCount, "{0}");
					tweener.PlayForward ();
				}

			}
			else {

				_boxCount += ev.DropModel.DropAmount;

				SetLabel ("_BoxCount", _boxCount.ToString ());
			}
		}
			
		void _OnTeamDefeated(Content.Events.TeamDefeatedWindowEvent teamDefeatedEvent)
		{
			// The bar hides when the human team is defeated, or when a defeated team leaves all
			// allies defeated.
			if (teamDefeatedEvent.TeamModel.IsHumanTeam) {

				_PlayHideTween ();
			}
			else if (teamDefeatedEvent.TeamModel.IsAllyTeamAllDefeated ()) {

				_PlayHideTween ();
			}
		}

		void _PlayHideTween()
		{
			var tweeners = gameObject.GetComponents<Telreto.UI.MRTweener> ();

			foreach (var each in tweeners) {
				// The tweens were disabled at awake, so they are enabled again before playing.
				each.enabled = true;
				each.ResetToBeginning ();
				each.PlayForward ();
			}
		}

		public void SyncStageTime(float remainTime)
		{
			// Negative time is clamped so the label never shows below zero.
			if (remainTime < 0.0f)
				remainTime = 0.0f;
			
			if (_remainTime != null) {
				_remainTime.text = StringHelper.GetTimeFormatString (remainTime);
			}
		}
    }

}
