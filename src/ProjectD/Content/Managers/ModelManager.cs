/*
 * Holds the app-wide AppModel and UserModel as a singleton behaviour and turns stage data into
 * InGameDataModel instances. A stage proto reaches the app model in one of two ways: from server
 * data through TryCachingStageProto, or from a JSON resource through TryLoadStageModel.
 * TryLoadInGameDataModel and GetHumanTeamSlot later read that cached proto back. Reset swaps both
 * models for fresh ones, so references taken earlier from AppModel or UserModel no longer point at
 * the live state.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Content;
using Telreto.ProjectD.Content.Models;

namespace Telreto.ProjectD.Content.Managers
{
    public class ModelManager : BehaviourSingleton<ModelManager>
    {
        private AppModel _appModel = new AppModel();

        private UserModel _userModel = new UserModel();

        public ModelManager()
        {
        }

        /// <summary>
        /// Registers as a prerequisite before preparing the first user model; _OnDestroy does the
        /// matching unregister.
        /// </summary>
        protected override void _OnAwake()
        {
            _RegisterPrerequisiteBehaviour();

            _userModel.TryPrepare();
        }

        protected override void _OnDestroy()
        {
            _UnregisterPrerequisiteBehaviour();
        }

        protected override void _OnStartSucceeded()
        {
        }

        /// <summary>
        /// The new user model is prepared the same way _OnAwake prepares the first one, so callers
        /// see a prepared UserModel after a reset.
        /// </summary>
        public void Reset()
        {
            _appModel = new AppModel();
            _userModel = new UserModel();

            _userModel.TryPrepare();
        }

        public AppModel AppModel
        {
            get { return _appModel; }
        }

        /// <summary>
        /// Builds a new InGameDataModel on every call from the stage proto the app model has
        /// cached. Returns false with a null result when nothing is cached.
        /// </summary>
        public bool TryLoadInGameDataModel(out InGameDataModel inGameDataModel)
        {
            inGameDataModel = null;
    
            // 스테이지 프로토를 찾아서

            StageProto stageProto;

            if (!_appModel.TryLoadCachedStageProto(out stageProto))
            {
                return false;
            }

            stageProto.TryPrepare();

            inGameDataModel = InGameDataModel.MakeByStageProto(stageProto);
            return true;
        }

        /// <summary>
        /// Party keys are slot numbers stored as strings, so a member under key "2" whose object ID
        /// matches yields 2. A matching member under a key that does not parse is skipped and the
        /// search goes on. No match, or no cached stage, gives -1.
        /// </summary>
        public int GetHumanTeamSlot(string objectID)
        {
            int slotNumber = -1;

            InGameDataModel dataModel;
            if(!TryLoadInGameDataModel(out dataModel))
            {
                return -1;
            }

            foreach (KeyValuePair<string, CharacterModel> pair in dataModel.PartyMemberChars)
            {
                if (pair.Value.IsObjectID(objectID) && int.TryParse(pair.Key, out slotNumber))
                {
                    return slotNumber;
                }
            }

            return -1;
        }

        public bool TryLoadStageModel(string modelPath, out InGameDataModel inGameDataModel)
        {
            StageProto modelObject;

            if (!_TryLoadModel(modelPath, out modelObject))
            {
                inGameDataModel = null;
                return false;
            }

            // The loaded proto is cached before it is wrapped, so a later TryLoadInGameDataModel
            // rebuilds from this same stage.
            _appModel.CachingStageProtoForLocalPlay(modelObject);

            // 유효성 체크

            modelObject.TryPrepare();

            // StageData 프로토타입을 캐싱 데이터 모델로 포장

            inGameDataModel = InGameDataModel.MakeByStageProto(modelObject);
            return true;
        }

        /// <summary>
        /// Both dataKey and "stage_model" must be present. The value under dataKey is passed with
        /// an as-cast, so a non-string value arrives as null.
        /// </summary>
        public bool TryCachingStageProto(string battleID, string dataKey, Dictionary<string, object> data)
        {
            if (data.ContainsKey(dataKey) == false)
            {
                return false;
            }

            if (data.ContainsKey("stage_model") == false)
            {
                return false;
            }

            _appModel.CachingStageProto(battleID, data[dataKey] as string, data);
            
            return true;
        }

        public UserModel UserModel
        {
            get { return _userModel; }
        }

        /// <summary>
        /// Reads text through ResourceManager and deserializes it as T. A missing resource and a
        /// null deserialization both return false with a null result.
        /// </summary>
        private bool _TryLoadModel<T>(string modelPath, out T outModel) where T : class
        {
            string json;

            if (!ResourceManager.Instance.TryLoadText(modelPath, out json))
            {
                outModel = null;
                return false;
            }

            outModel = ObjectMapper.JsonObjectMapper.Deserialize<T>(json);
            if (outModel == null)
            {
                outModel = null;
                return false;
            }

            return true;
        }
    }
}
