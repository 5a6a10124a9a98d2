/*
 * Extends the out-game character model with the battle it belongs to, so the RemainHP view can
 * show a parallel-expedition enemy's remaining health from the user's ParallelExpeditionModel.
 * SetBattleProto must be called before that view can be shown at all.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
  [Mappable]
  public class BattleTypeCharModel : OutGameCharModel
  {
    private BattleType _battleType;
    private BattleProto _battleProto;

    private BattleProto.EnemyInfo _cachedEnemyInfo;

    public BattleTypeCharModel(BattleProto.EnemyInfo info) : base(info)
    {
      this._cachedEnemyInfo = info;
    }

    public void SetBattleProto(BattleProto battleProto)
    {
      this._battleProto = battleProto;
      this._battleType = battleProto.BattleType;
    }

    protected override bool _TrySyncUIView(string attrName, UIView view)
    {
      switch (attrName)
      {
        case "RemainHP":
          // Stays hidden unless every condition below holds; if the enemy lookup then fails, the
          // bar is shown but keeps its previous value.
          view.gameObject.SetActive(false);
          if (this._battleType == BattleType.PARALLEL_EXPEDITION)
          {
            if (this._cachedEnemyInfo == null || this._battleProto == null || !(this._battleProto is ParallelBattleProto))
            {
              break;
            }
            int expeditionIndex = (this._battleProto as ParallelBattleProto).ParallelExpeditionIndex;

            view.gameObject.SetActive(true);
            UIProgressBar progressBar = view.GetComponent<UIProgressBar>();
            ParallelExpeditionModel parallelModel = BehaviourSingleton<ModelManager>.Instance.UserModel.ParallelExpeditionModel;
            if (parallelModel.TryGetEnemyCharacterInfo(expeditionIndex, this._cachedEnemyInfo.EnemySlot, out ParallelExpeditionInfo.ParallelEnemyInfo info))
            {
              // The bar value is remaining HP over max HP.
              float progressRatio = info.RemainHP / info.MaxHP;
              progressBar.value = progressRatio;                
            }
          }
          break;
        // The SpGauge attributes are claimed here and left untouched, so the base class does not
        // handle them.
        case "SpGauge1":
          break;
        case "SpGauge2":
          break;
        default:
          return base._TrySyncUIView(attrName, view);
      }
      return true;
    }
  }
}
