/*
 * Holds a list of window descriptions to restore later, plus a cached stage proto with its battle
 * and campaign IDs. Windows go in through CachingWindow or CachingWindows and come back out
 * through RestoreCachedWindows, which then clears the list. A stage proto is cached in one of two
 * ways: CachingStageProto builds it from stage data, and CachingStageProtoForLocalPlay takes it
 * directly. TryLoadCachedStageProto reads it back, and StageProtoPrepared reports whether one is
 * held.
 */
namespace Telreto.ProjectD.Content.Models
{
    using System.Collections.Generic;
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.Protos;
    using Telreto.ProjectD.Framework.Types;

    [Mappable]
    public class AppModel : Document
    {
        /// <summary>
        /// The field is static, so every AppModel instance adds to and restores from the same list.
        /// </summary>
        private static List<WindowMetaModel> _cachedMetaModel = new List<WindowMetaModel>();
        private StageProto _cachedStageProto = null;
        private string _campaignID = string.Empty;
        private string _curBattleID = string.Empty;

        public void RestoreCachedWindows(WindowManager windowManager)
        {
            if (_cachedMetaModel.Count == 0)
                return;

            windowManager.RestoreWindows(_cachedMetaModel);
            // Clearing after the restore means each cached window is restored only once; a second
            // call finds the list empty and returns.
            ResetCachedWindows();
        }

        public void CachingWindow(WindowMetaModel metaModel)
        {
            _cachedMetaModel.Add(metaModel);
        }

        public void CachingWindows(List<WindowMetaModel> metaModel)
        {
            _cachedMetaModel.AddRange(metaModel);
        }

        public void ResetCachedWindows()
        {
            _cachedMetaModel.Clear();
        }

        public bool TryLoadCachedStageProto(out StageProto outStageProto)
        {
            if (_cachedStageProto == null)
            {
                outStageProto = null;
                return false;
            }

            outStageProto = _cachedStageProto;
            return true;
        }

        public string CampaignID
        {
            get { return _campaignID; }
        }

        public string CurBattleID
        {
            get { return _curBattleID; }
        }

        public bool StageProtoPrepared
        {
            get { return _cachedStageProto != null; }
        }

        public int CurWaveCount { get; set; }

        /// <summary>
        /// CampaignID and CurBattleID keep whatever values they last held.
        /// </summary>
        public void CachingStageProtoForLocalPlay(StageProto stageProto)
        {
            _cachedStageProto = stageProto;
        }

        public void CachingStageProto(string battleID, string campaignID, Dictionary<string, object> stageData)
        {
            // Without a stage_model entry nothing changes, neither the IDs nor any previously
            // cached proto.
            if (stageData.ContainsKey("stage_model") == false)
                return;

            _campaignID = campaignID;
            _curBattleID = battleID;
            var stageModel = stageData["stage_model"] as Dictionary<string, object>;
            StageProto stagePrito = ObjectMapperHelper.Unmarshall<StageProto>(stageModel);
            stagePrito.BindBattleID(_curBattleID);
            stagePrito.TryPrepare();
            _cachedStageProto = stagePrito;
        }
    }
}
