/*
 * Loads sound and background-music clips listed in a JSON table. Background music plays on two
 * looping sources that cross-fade, and short sounds play from a fixed pool of ten non-looping
 * sources. Startup runs as a coroutine: it loads clips, builds the sources, restores both mute
 * flags from saved preferences, reports success, and only then sets the initialized flag and
 * replays any music request made earlier. Each frame, Update advances the cross-fade and, about
 * every 0.1 seconds, moves finished sources from the playing list back to the free queue for
 * reuse. F11 and F12 toggle the two mute flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


using Telreto.ObjectMapper;
using Telreto.ProjectD.Content;
using Telreto.ProjectD.Content.Singletons;

namespace Telreto.ProjectD.Content.Managers
{
    /// <summary>
    /// Unity adds an AudioListener to this object if one is missing.
    /// </summary>
    [RequireComponent(typeof(AudioListener))]
    public class SoundPlayer : BehaviourSingleton<SoundPlayer>
    {
        public bool IsBgmMute { get; private set; }
        public bool IsSoundMute { get; private set; }

        /// <summary>
        /// Keys under which MuteBgm and MuteSound store their flags through PlayPrefsHelper;
        /// _OnStart reads them back.
        /// </summary>
        private const string _muteBgmPrefKey = "option_mute_bgm";
        private const string _muteSoundPrefKey = "option_mute_sound";

        private bool _inited = false;

        private AudioSource _mainBgmSource;
        private AudioSource _subBgmSource;

        /// <summary>
        /// Target music volume: 0.7 when unmuted and 0 when muted. A cross-fade splits this amount
        /// between the two music sources.
        /// </summary>
        private float _curBgmVolume;
        private bool _bgmFadePlaying = false;
        /// <summary>
        /// Seconds elapsed since the current fade began; Update ends the fade once this passes 2.
        /// </summary>
        private float _bgmFadeProgress = 0f;

        /// <summary>
        /// Countdown to the next sweep of finished sources. It starts at 0, so the first sweep runs
        /// on the second frame.
        /// </summary>
        private float _remainInterval = 0f;

        /// Key: BgmID, Value: Bgm 리소스
        private Dictionary<string, AudioClip> _bgmClipDict = new Dictionary<string, AudioClip>();

        /// Key: SoundID, Value: Sound 리소스
        private Dictionary<string, AudioClip> _audioClipDict = new Dictionary<string, AudioClip>();

        /// <summary>
        /// _totalSourceList holds every sound source so MuteSound can reach all of them. _playSound
        /// and the Update sweep move each source between the free queue and the playing list.
        /// </summary>
        private List<AudioSource> _totalSourceList = new List<AudioSource>();
        private Queue<AudioSource> _freeSourceQue = new Queue<AudioSource>();
        private LinkedList<AudioSource> _playingList = new LinkedList<AudioSource>();

        /// <summary>
        /// Music ID requested before startup finished. Only the last such request is kept, and the
        /// end of _OnStart replays it.
        /// </summary>
        private string _preservedBgmID = string.Empty;

        private float _nonePlayingSourceCheckInterval = 0.1f;


        /// <summary>
        /// Shape of the JSON table: "sound" and "bgm" each map an ID to a file name, and both are
        /// marked required for the mapper.
        /// </summary>
        [Mappable]
        private class InternalSoundTable
        {
            [MappingField("sound", MappingFieldOption.Required)]
            public Dictionary<string, string> SoundIDFileNameDict = new Dictionary<string, string>();

            [MappingField("bgm", MappingFieldOption.Required)]
            public Dictionary<string, string> BgmIDFileNameDict = new Dictionary<string, string>();


            /// <summary>
            /// Returns null when the text cannot be loaded; otherwise returns whatever the mapper
            /// deserializes.
            /// </summary>
            public static InternalSoundTable MakeTable()
            {
                InternalSoundTable table = new InternalSoundTable();
                string jsonText;
                if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadText("RunGameText/sound_table.json", out jsonText)) {
                    table = null;
                    return table;
                }

                table = JsonObjectMapper.Deserialize<InternalSoundTable>(jsonText);
                return table;
            }
        }


        /// <summary>
        /// Each yield return null pushes the next step one frame later. The flag is set after
        /// onResult, and the preserved music is replayed only after that.
        /// </summary>
        protected override IEnumerator _OnStart(Action<StartState> onResult) {
            _curBgmVolume = 0.7f;

            if (!_TryLoadAudioClips()) {
                onResult.Invoke(StartState.FAILED);
            }
            yield return null;

            // Both music sources loop, and a faded change swaps their roles.
            _mainBgmSource = this._MakeAudioSourceObject("bgm_source_1", true);
            _subBgmSource = this._MakeAudioSourceObject("bgm_source_2", true);
            yield return null;

            // Ten sources cap the number of simultaneous sounds; when all are busy, _playSound
            // reuses the oldest.
            for (int i = 0; i < 10; ++i) {
                AudioSource newSource = this._MakeAudioSourceObject("audio_souce");
                this._totalSourceList.Add(newSource);
                this._freeSourceQue.Enqueue(newSource);
            }

            this.IsBgmMute = PlayPrefsHelper.GetBool(SoundPlayer._muteBgmPrefKey, false);

            this.IsSoundMute = PlayPrefsHelper.GetBool(SoundPlayer._muteSoundPrefKey, false);
            // These calls need the sources created above, because they set their volumes. They
            // also write the same flags back to preferences.
            this.MuteBgm(this.IsBgmMute);
            this.MuteSound(this.IsSoundMute);

            onResult(StartState.SUCCEEDED);
            this._inited = true;

            // PlayBGM only stores the ID while _inited is false, so this call must come after the
            // flag is set.
            if (!string.IsNullOrEmpty(this._preservedBgmID)) {
                this.PlayBGM(this._preservedBgmID);
            }
        }

        /// <summary>
        /// A clip file that fails to load is skipped, so only a missing table returns false. IDs
        /// whose clips were skipped are later ignored by PlayBGM and _playSound.
        /// </summary>
        private bool _TryLoadAudioClips()
        {
            InternalSoundTable tableData = SoundPlayer.InternalSoundTable.MakeTable();
            if (tableData == null) {
                return false;
            }

            string soundPath = string.Empty;
            _audioClipDict.Clear();
            foreach (KeyValuePair<string, string> soundIDPair in tableData.SoundIDFileNameDict)
            {
                soundPath = string.Format("RunGame/Sounds/Clip/{0}", soundIDPair.Value);
                AudioClip audioClip;
                if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadAudioClip(soundPath, out audioClip)) {
                    continue;
                }
                this._audioClipDict.Add(soundIDPair.Key, audioClip);
            }

            _bgmClipDict.Clear();
            foreach (KeyValuePair<string, string> bgmIDPair in tableData.BgmIDFileNameDict)
            {
                soundPath = string.Format("RunGame/Sounds/BGMs/{0}", bgmIDPair.Value);
                AudioClip bgmClip;
                if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadAudioClip(soundPath, out bgmClip)) {
                    continue;
                }
                this._bgmClipDict.Add(bgmIDPair.Key, bgmClip);
            }

            return true;
        }


        /// <summary>
        /// Unknown IDs are ignored. Before startup completes, the ID is only remembered.
        /// </summary>
        public void PlayBGM(string bgmID, bool instant = false)
        {
            if (!this._inited) {
                this._preservedBgmID = bgmID;
                return;
            }
           
            AudioClip bgmClip;
            if (!this._bgmClipDict.TryGetValue(bgmID, out bgmClip)) {
                return;
            }

            this._PlayBgmAudioClip(bgmClip, instant);
        }

        /// <summary>
        /// Asking for the clip already on the main source does nothing, even during its fade-in.
        /// </summary>
        private void _PlayBgmAudioClip(AudioClip clip, bool instant = false)
        {
            if(this._mainBgmSource.clip != null && this._mainBgmSource.clip.Equals(clip)) {
                return;
            }

            // An instant switch cancels any running fade and starts the clip on the main source at
            // full music volume. It also stops the other source.
            if(instant) {
                this._bgmFadePlaying = false;
                this._mainBgmSource.volume = this._curBgmVolume;
                this._mainBgmSource.clip = clip;
                this._mainBgmSource.Play();
                this._subBgmSource.Stop();
            } else {
                // 전체 재생 시간 2초.
                this._bgmFadeProgress = 0f;

                // For a fade, the roles swap. The old main becomes the sub source and keeps
                // playing while Update lowers it, and the new clip starts on the other source at
                // volume 0. A fade already running restarts from progress 0.
                AudioSource temp = this._subBgmSource;
                this._subBgmSource = this._mainBgmSource;
                this._mainBgmSource = temp;

                this._mainBgmSource.volume = 0f;
                this._mainBgmSource.clip = clip;
                this._mainBgmSource.Play();

                this._bgmFadePlaying = true;
            }
        }


        /// <summary>
        /// Sounds are dropped before startup and for unknown IDs. If no source is free, the head of
        /// the playing list (the earliest started still tracked) is cut off, reused and moved to
        /// the tail.
        /// </summary>
        private void _playSound(string soundID)
        {
            if (!this._inited) {
                return;
            }

            AudioClip parsedClip;
            if (!this._audioClipDict.TryGetValue(soundID, out parsedClip)) {
                return;
            }
            
            AudioSource source;
            if (this._freeSourceQue.Count > 0)
            {
                source = this._freeSourceQue.Dequeue();
                source.clip = parsedClip;
                source.Play();
                this._playingList.AddLast(source);
            }
            else
            {
                source = this._playingList.First.Value;
                source.clip = parsedClip;
                source.Play();
                this._playingList.RemoveFirst();
                this._playingList.AddLast(source);
            }
        }

        /// <summary>
        /// Goes through Instance, so the singleton must already exist.
        /// </summary>
        public static void PlaySound(string soundID)
        {
            SoundPlayer.Instance._playSound(soundID);
        }


        /// <summary>
        /// Saves the flag and sets both music sources at once. A running fade uses the new
        /// _curBgmVolume from the next frame on.
        /// </summary>
        public void MuteBgm(bool mute)
        {
            this.IsBgmMute = mute;

            PlayPrefsHelper.SetBool(SoundPlayer._muteBgmPrefKey, mute);
            this._curBgmVolume = (IsBgmMute) ? 0f : 0.7f;
            this._mainBgmSource.volume = this._curBgmVolume;
            this._subBgmSource.volume = this._curBgmVolume;
        }

        /// <summary>
        /// Affects only the pooled sound sources, at volume 1 when unmuted. The music sources are
        /// not in _totalSourceList.
        /// </summary>
        public void MuteSound(bool mute)
        {
            this.IsSoundMute = mute;

            PlayPrefsHelper.SetBool(SoundPlayer._muteSoundPrefKey, mute);
            foreach (AudioSource src in this._totalSourceList) {
                src.volume = (IsSoundMute) ? 0f : 1.0f;
            }
        }


        private void Update() {
            if (Input.GetKeyDown(KeyCode.F11)) {
                this.MuteBgm(!this.IsBgmMute);
            }
            if (Input.GetKeyDown(KeyCode.F12)) {
                this.MuteSound(!this.IsSoundMute);
            }

            // Example at volume 0.7: after 1 second the ratio is 0.5, so main and sub each get
            // 0.35. The ratio is taken before deltaTime is added, so the last applied frame has a
            // ratio just over 1. Lerp clamps that to full volume and sets sub to 0 before it
            // stops.
            if (this._bgmFadePlaying)
            {
                float newVolume = this._bgmFadeProgress / 2f;
                float mainVol = Mathf.Lerp(0f, this._curBgmVolume, newVolume);
                float subVol = this._curBgmVolume - mainVol;
                this._bgmFadeProgress += Time.deltaTime;

                this._mainBgmSource.volume = mainVol;
                this._subBgmSource.volume = subVol;

                if (newVolume > 1f) {
                    this._bgmFadePlaying = false;
                    this._subBgmSource.Stop();
                }
            }

            // Each node's successor is read before the node is removed, so removing it does not
            // break the walk.
            if (this._remainInterval < 0f) {
                this._remainInterval = this._nonePlayingSourceCheckInterval;

                if (this._playingList.Count > 0)
                {
                    LinkedListNode<AudioSource> node = this._playingList.First;

                    while (node != null)
                    {
                        LinkedListNode<AudioSource> nextNode = node.Next;

                        if (!node.Value.isPlaying)
                        {
                            this._playingList.Remove(node);
                            this._freeSourceQue.Enqueue(node.Value);
                        }
                        node = nextNode;
                    }
                }
            }

            this._remainInterval -= Time.deltaTime;
        }

        /// <summary>
        /// Each source gets its own child object, parented here, with playOnAwake off so it stays
        /// silent until Play.
        /// </summary>
        private AudioSource _MakeAudioSourceObject(string sourceName, bool loop = false)
        {
            GameObject soundObject = new GameObject(sourceName);
            soundObject.transform.parent = this.gameObject.transform;
            AudioSource source = soundObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = loop;
            return source;
        }
    }
}
