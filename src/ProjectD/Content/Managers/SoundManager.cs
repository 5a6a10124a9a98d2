/*
 * Plays game sounds from two JSON tables. A category table yields one SoundQueueController per
 * SoundType, and a sound table maps sound IDs to protos whose audio files are loaded once into a
 * clip cache. TryPrepare must run first; until it succeeds, PlaySound ignores every request. After
 * that, game events and API events are routed into PlaySound, which picks a clip from the proto
 * and hands it to the queue for that proto's SoundType. BGM and all other types are muted and
 * scaled separately, and the user's saved settings are applied at the end of TryPrepare.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Content.Managers
{
    [RequireComponent(typeof(AudioListener))]
    public class SoundManager : BehaviourSingleton<SoundManager>
    {
        /// <summary>
        /// Set by the first TryPrepare that gets past both table loads. It gates PlaySound and
        /// keeps the handlers from being registered twice when TryPrepare runs again.
        /// </summary>
        bool _isInited = false;

        /// <summary>
        /// Keyed by audio file name rather than sound ID, so protos that share a file share one
        /// loaded clip.
        /// </summary>
        private Dictionary<string, AudioClip> _audioClipDict = new Dictionary<string, AudioClip>();
        private Dictionary<SoundType, SoundQueueController> _soundQueueCtrlDict = new Dictionary<SoundType, SoundQueueController>();
        private Dictionary<string, SoundProto> _soundDict = new Dictionary<string, SoundProto>();
        private Dictionary<SoundType, SoundQueueProto> _soundCategoryInfo = new Dictionary<SoundType, SoundQueueProto>();

        public SoundManager()
        {
        }

        /// <summary>
        /// Runs in a fixed order: category table, sound table, clip caching, then queues. A failure
        /// in either table load returns false before queues or events are touched. Calling it again
        /// reloads the tables and updates existing queue controllers in place instead of creating
        /// duplicates.
        /// </summary>
        public bool TryPrepare()
        {
            if (!_TryLoadSoundCategoryTable(AppConfig.Instance.SoundCategoryTablePath))
            {
                return false;
            }

            if (!_TryLoadSoundTable(AppConfig.Instance.SoundTablePath))
            {
                return false;
            }
            
            // Caching AudioClips

            _audioClipDict.Clear();

            foreach(var soundProto in _soundDict.Values)
            {
                _CachingAudioClip(soundProto);
            }

            // Create Sound Queues
            foreach (KeyValuePair<SoundType, SoundQueueProto> pair in _soundCategoryInfo)
            {
                if (_soundQueueCtrlDict.ContainsKey(pair.Key))
                {
                    SoundQueueController soundQueueCtrl = _soundQueueCtrlDict[pair.Key];
                    soundQueueCtrl.UpdateProto(pair.Value);
                }
                else
                {
                    // Each new queue gets its own GameObject, named after its SoundType and
                    // parented under this manager; _OnDestroy later destroys it through the
                    // dictionary.
                    var soundQueueCtrl = new GameObject(pair.Value.SoundType.ToString()).
                          AddComponent<SoundQueueController>();
                    soundQueueCtrl.transform.parent = this.transform;
                    soundQueueCtrl.Prepare(pair.Value);
                    _soundQueueCtrlDict.Add(pair.Key, soundQueueCtrl);
                }
            }

            if (!_isInited)
            {
                _RegisterEvents();
            }

            _isInited = true;

            #region Sync UserConfig setting

            // Missing settings fall back to unmuted and full volume (1.0).
            bool useMuteBGM = UserConfig.Get(UserSetting.SYSTEM_BGM_MUTE, false);
            bool useMuteEffect = UserConfig.Get(UserSetting.SYSTEM_EFFECT_MUTE, false);
            float useVolumeBGM = UserConfig.GetFloat(UserSetting.SYSTEM_BGM_VOLUME, 1.0f);
            float useVolumeEffect = UserConfig.GetFloat(UserSetting.SYSTEM_EFFECT_VOLUME, 1.0f);

            // Mutes are applied before volumes. The BGM volume is written back to UserConfig here,
            // just as ChangeEffectVolume always saves the effect volume.
            MuteBGM(useMuteBGM);
            MuteEffectSound(useMuteEffect);

            // 볼륨 Set + 저장
            ChangeBgmVolume(useVolumeBGM, true);
            ChangeEffectVolume(useVolumeEffect);

            #endregion // Sync UserConfig setting

            return true;
        }

        /// <summary>
        /// Destroys the queue GameObjects this manager created, then removes the handlers that
        /// _RegisterEvents adds.
        /// </summary>
        protected override void _OnDestroy()
        {
            base._OnDestroy();

            foreach (KeyValuePair<SoundType, SoundQueueController> pair in _soundQueueCtrlDict)
            {
                GameObject.Destroy(pair.Value.gameObject);
            }

            _UnregisterEvents();
        }

        /// <summary>
        /// Object events carry gameplay sounds; EventManager events carry API responses and user
        /// setting changes.
        /// </summary>
        private void _RegisterEvents()
        {
            ObjectEventManager.RegisterEvent<ActorAddedObjectEvent>(_OnActorAdded);
            ObjectEventManager.RegisterEvent<MakeMapCompleteObjectEvent>(_OnMapCreated);

            ObjectEventManager.RegisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);

            ObjectEventManager.RegisterEvent<SoundPlayObjectEvent>(_OnSoundPlayRaised);

            EventManager.RegisterEvent<ApiCallEndEvent>(_OnApiEndEvent);

            EventManager.RegisterEvent<ConfigChanged>(_OnConfigChanged);
        }

        private void _UnregisterEvents()
        {
            ObjectEventManager.UnregisterEvent<ActorAddedObjectEvent>(_OnActorAdded);
            ObjectEventManager.UnregisterEvent<MakeMapCompleteObjectEvent>(_OnMapCreated);

            ObjectEventManager.UnregisterEvent<CharacterDiedObjectEvent>(_OnCharacterDied);

            ObjectEventManager.UnregisterEvent<SoundPlayObjectEvent>(_OnSoundPlayRaised);

            EventManager.UnregisterEvent<ApiCallEndEvent>(_OnApiEndEvent);

            EventManager.UnregisterEvent<ConfigChanged>(_OnConfigChanged);
        }

        /// <summary>
        /// A positive Delay waits that many seconds in a coroutine on this behaviour before
        /// playing. A zero or negative delay plays at once.
        /// </summary>
        private void _OnSoundPlayRaised(SoundPlayObjectEvent ev)
        {
            if(ev.Delay > 0)
            {
                StartCoroutine(_DelayedPlaySound(ev.SoundID, ev.Delay));
            }
            else
            {
                PlaySound(ev.SoundID);
            }
        }

        /// <summary>
        /// Looks the API name up in the configured response-sound map; an API with no entry plays
        /// nothing.
        /// </summary>
        private void _OnApiEndEvent(ApiCallEndEvent ev)
        {
            string apiName = ev.ApiName;
            string soundID = string.Empty;

            if (AppConfig.Instance.ApiResponseSound.TryGetValue(apiName, out soundID))
            {
                PlaySound(soundID);
            }
        }

        private IEnumerator _DelayedPlaySound(string soundID, float delay)
        {
            yield return new WaitForSeconds(delay);
            PlaySound(soundID);
        }

        /// <summary>
        /// Plays every sound whose TargetMapTheme occurs inside the map name, so several sounds may
        /// play for one map. For example, a theme of "forest" matches a map named "forest_02".
        /// Sounds with no theme are skipped.
        /// </summary>
        private void _OnMapCreated(MakeMapCompleteObjectEvent ev)
        {
            string mapName = ev.MapName;
            foreach (KeyValuePair<string, SoundProto> pair in _soundDict)
            {
                if (string.IsNullOrEmpty(pair.Value.TargetMapTheme))
                    continue;

                if (mapName.Contains(pair.Value.TargetMapTheme))
                {
                    PlaySound(pair.Value.SoundID);
                }
            }
        }

        /// <summary>
        /// The two type checks are independent, and each plays the sound ID taken from its proto.
        /// </summary>
        private void _OnActorAdded(ActorAddedObjectEvent ev)
        {
            if (ev.ActorModel is EffectModel)
            {
                var effectModel = ev.ActorModel as EffectModel;
                string soundID = effectModel.EffectProto.EffectSoundID;
                PlaySound(soundID);
            }

            if (ev.ActorModel is ProjectileModel)
            {
                var projectileModel = ev.ActorModel as ProjectileModel;
                string soundID = projectileModel.ProjectileProto.ProjectileID;
                PlaySound(soundID);
            }
        }

        /// <summary>
        /// The death sound plays first. The bonus sound is added only when the character carries a
        /// positive LuckyMoney.
        /// </summary>
        private void _OnCharacterDied(CharacterDiedObjectEvent ev)
        {
            CharacterModel charModel = ev.CharacterModel;

            string soundID = charModel.SoundDie;
            PlaySound(soundID);

            if (charModel.LuckyMoney > 0)
            {
                PlaySound(AppConfig.Instance.LuckyBonusAppearSoundID);
            }
        }

        /// <summary>
        /// Only the two mute keys are handled here; volume changes reach the queues through
        /// ChangeBgmVolume and ChangeEffectVolume.
        /// </summary>
        private void _OnConfigChanged(ConfigChanged ev)
        {
            if (ev.SettingKey == UserSetting.SYSTEM_BGM_MUTE)
            {
                bool settingValue = UserConfig.Get(ev.SettingKey, false);
                MuteBGM(settingValue);
            }

            else if (ev.SettingKey == UserSetting.SYSTEM_EFFECT_MUTE)
            {
                bool settingValue = UserConfig.Get(ev.SettingKey, false);
                MuteEffectSound(settingValue);
            }
        }

        /// <summary>
        /// Fills _soundCategoryInfo from the "sound_categorys" array. A later entry with the same
        /// SoundType replaces an earlier one.
        /// </summary>
        private bool _TryLoadSoundCategoryTable(string tablePath)
        {
            _soundDict.Clear();

            List<object> soundCategoryList;

            if (!_TryLoadTableObject(tablePath, "sound_categorys", out soundCategoryList))
            {
                return false;
            }

            // 프로토로 변환

            foreach (object soundCategory in soundCategoryList)
            {
                SoundQueueProto soundProto = ObjectMapperHelper.Unmarshall<SoundQueueProto>(soundCategory);

                if (_soundCategoryInfo.ContainsKey(soundProto.SoundType))
                {
                    _soundCategoryInfo[soundProto.SoundType] = soundProto;
                }
                else
                {
                    _soundCategoryInfo.Add(soundProto.SoundType, soundProto);
                }
            }

            return true;
        }

        // 경로
        private bool _TryLoadSoundTable(string tablePath)
        {
            // Rebuilds _soundDict from the "sound_datas" array; for duplicate SoundIDs, the last
            // entry read is kept.
            _soundDict.Clear();

            List<object> dataList;

            if (!_TryLoadTableObject(tablePath, "sound_datas", out dataList))
            {
                return false;
            }

            string json;

            if (!ArchiveResourceManager.Instance.TryLoadText(tablePath, out json, AppConfig.Instance.BuiltinTableBaseDir))
            {
                return false;
            }

            // 프로토로 변환

            foreach (object data in dataList)
            {
                SoundProto soundProto = ObjectMapperHelper.Unmarshall<SoundProto>(data);

                if (_soundDict.ContainsKey(soundProto.SoundID))
                {
                    _soundDict[soundProto.SoundID] = soundProto;
                }
                else
                {
                    _soundDict.Add(soundProto.SoundID, soundProto);
                }
            }

            return true;
        }

        /// <summary>
        /// Loads the table text from the archive under the built-in table directory, parses it with
        /// MiniJson into a dictionary, and unmarshals the value under tableKey into T. Each of
        /// these returns false: missing text, a root that is not an object, a missing key, or a
        /// null unmarshal.
        /// </summary>
        private bool _TryLoadTableObject<T>(string tablePath, string tableKey, out T tableObject) where T : class
        {
            string json;
            
            if (!ArchiveResourceManager.Instance.TryLoadText(tablePath, out json, AppConfig.Instance.BuiltinTableBaseDir))
            {
                tableObject = null;
                return false;
            }

            Dictionary<string, object> dataDict = MiniJson.Deserialize(json) as Dictionary<string, object>;
            if (dataDict == null)
            {
                tableObject = null;
                return false;
            }

            object tableData = null;

            if (!dataDict.TryGetValue(tableKey, out tableData))
            {
                tableObject = null;
                return false;
            }

            tableObject = ObjectMapperHelper.Unmarshall<T>(tableData);

            if (tableObject == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Caches the single SoundFileName and then each entry of SoundFileNames. Empty names and
        /// names already cached are skipped, and AppConfig builds the load path from each file
        /// name.
        /// </summary>
        private void _CachingAudioClip(SoundProto soundProto)
        {
            AudioClip audioClip;
            string audioPath;

            if (!string.IsNullOrEmpty(soundProto.SoundFileName) && !(_audioClipDict.ContainsKey(soundProto.SoundFileName)))
            {
                audioPath = AppConfig.Instance.GetAudioClipPath(soundProto.SoundFileName);
                ResourceManager.Instance.TryLoadAudioClip(audioPath, out audioClip);
                _audioClipDict.Add(soundProto.SoundFileName, audioClip);
            }

            if (soundProto.SoundFileNames == null)
                return;

            foreach(string soundFileName in soundProto.SoundFileNames)
            {
                if (string.IsNullOrEmpty(soundFileName))
                    continue;

                if (_audioClipDict.ContainsKey(soundFileName))
                    continue;

                audioPath = AppConfig.Instance.GetAudioClipPath(soundFileName);
                ResourceManager.Instance.TryLoadAudioClip(audioPath, out audioClip);
                _audioClipDict.Add(soundFileName, audioClip);
            }
        }

        /// <summary>
        /// Applies to every queue except BGM.
        /// </summary>
        public void MuteEffectSound(bool mute)
        {
            foreach (KeyValuePair<SoundType, SoundQueueController> pair in _soundQueueCtrlDict)
            {
                if (pair.Key == SoundType.BGM)
                    continue;

                pair.Value.Mute(mute);
            }
        }

        /// <summary>
        /// Applies only to the BGM queue.
        /// </summary>
        public void MuteBGM(bool mute)
        {
            foreach (KeyValuePair<SoundType, SoundQueueController> pair in _soundQueueCtrlDict)
            {
                if (pair.Key != SoundType.BGM)
                    continue;

                pair.Value.Mute(mute);
            }
        }

        /// <summary>
        /// With isConfigSet false, the queues change volume but UserConfig is not updated.
        /// </summary>
        public void ChangeBgmVolume(float targetVolume, bool isConfigSet = true)
        {
            if(isConfigSet)
                UserConfig.SetFloat(UserSetting.SYSTEM_BGM_VOLUME, targetVolume);

            foreach (KeyValuePair<SoundType, SoundQueueController> pair in _soundQueueCtrlDict)
            {
                SoundType soundType = pair.Key;

                if (soundType != SoundType.BGM)
                    continue;

                pair.Value.ChangeVolume(targetVolume);
            }
        }

        /// <summary>
        /// Always saves the value first, then applies it to every queue except BGM.
        /// </summary>
        public void ChangeEffectVolume(float targetVolume)
        {
            UserConfig.SetFloat(UserSetting.SYSTEM_EFFECT_VOLUME, targetVolume);

            foreach (KeyValuePair<SoundType, SoundQueueController> pair in _soundQueueCtrlDict)
            {
                SoundType soundType = pair.Key;

                if (soundType == SoundType.BGM)
                    continue;

                pair.Value.ChangeVolume(targetVolume);
            }
        }

        /// <summary>
        /// Returns silently in any of these cases: not prepared, an empty or unknown ID, no clip
        /// picked, or no queue for the proto's SoundType. Otherwise the clip goes to that queue
        /// along with the proto's IsLoop flag.
        /// </summary>
        public void PlaySound(string soundID)
        {
            if (!_isInited)
            {
                return;
            }

            if (string.IsNullOrEmpty(soundID))
            {
                return;
            }

            SoundProto soundProto;
            AudioClip audioClip = null;

            if (!_soundDict.TryGetValue(soundID, out soundProto))
            {
                return;
            }

            if (!_TryGetRandomClip(soundProto, out audioClip))
            {
                return;
            }

            if (!_soundQueueCtrlDict.ContainsKey(soundProto.SoundType))
            {
                return;
            }

            _soundQueueCtrlDict[soundProto.SoundType].PlaySound(audioClip, soundProto.IsLoop);
        }

        /// <summary>
        /// The proto chooses a file name, and the clip is then looked up in the cache filled by
        /// _CachingAudioClip; a name that was never cached returns false.
        /// </summary>
        private bool _TryGetRandomClip(SoundProto soundProto, out AudioClip audioClip)
        {
            string clipName = string.Empty;

            if (!soundProto.TryPickRandomClip(out clipName))
            {
                audioClip = null;
                return false;
            }

            if (!_audioClipDict.TryGetValue(clipName, out audioClip))
            {
                return false;
            }

            return true;
        }
    }
}
