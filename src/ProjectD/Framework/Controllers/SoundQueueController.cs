/*
 * Plays sounds of one category through a fixed pool of child AudioSources sized by the proto's
 * OncePlayMax. Prepare builds the pool and must run before any play or Update, since the
 * collections are created there. PlaySound takes an idle source from a stack; when none is idle
 * and the proto prefers recent plays, it stops and reuses the source that started earliest;
 * otherwise the sound is dropped. Each Update returns stopped sources to the idle stack, and
 * volume and mute are applied to every pooled source and remembered for sources built later.
 */
using Telreto.ProjectD.Framework.Protos;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class SoundQueueController : BaseBehaviour
    {
        private SoundQueueProto _soundQueueProto;

        /// <summary>
        /// Sources in start order, oldest first; the first entry is the one reused when the pool is
        /// full.
        /// </summary>
        private LinkedList<AudioSource> _playingList;
        private Stack<AudioSource> _preparedSourceStack;

        private List<AudioSource> _cachedAudioSourceList;
        
        /// <summary>
        /// Time of the last successful start, used to space plays by MinInterval.
        /// </summary>
        private float _recentPlayTime;
        private float _curVolume = 1f;

        private bool _isMute = false;

        public void Prepare(SoundQueueProto categoryProto)
        {
            _soundQueueProto = categoryProto;

            _playingList = new LinkedList<AudioSource>();
            _cachedAudioSourceList = new List<AudioSource>();

            _preparedSourceStack = new Stack<AudioSource>();
            for (int i = 0; i < _soundQueueProto.OncePlayMax; ++i)
            {
                // The index is padded to two digits, so the fourth source's name ends in "Source
                // 03".
                var sourceName = string.Format("{0} Source {1}",
                    _soundQueueProto.SoundType, i.ToString("D2"));
                var gameObject = new GameObject(sourceName);
                var audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.playOnAwake = false;
                audioSource.volume = _curVolume;
                audioSource.mute = _isMute;

                gameObject.transform.parent = transform;
                _preparedSourceStack.Push(audioSource);

                _cachedAudioSourceList.Add(audioSource);
            }
        }

        public void UpdateProto(SoundQueueProto categoryProto)
        {
            _soundQueueProto = categoryProto;

            // Copied to an array before destroying; the old sources and their playing clips go
            // away, and Prepare builds a fresh pool at the new size.
            var sourceArray = _cachedAudioSourceList.ToArray();
            for (int i = 0, count = sourceArray.Length; i < count; ++i)
            {
                Destroy(sourceArray[i].gameObject);
            }

            _playingList.Clear();
            _preparedSourceStack.Clear();
            _cachedAudioSourceList.Clear();

            Prepare(categoryProto);
        }

        public void PlaySound(AudioClip audioClip, bool loop = false)
        {
            AudioSource prepared;
            if (_TryGetSuitableAudioSource(out prepared))
            {
                prepared.clip = audioClip;
                prepared.loop = loop;
                prepared.Play();

                _recentPlayTime = Time.realtimeSinceStartup;
            }
        }

        private bool _TryGetSuitableAudioSource(out AudioSource audioSource)
        {
            var time = Time.realtimeSinceStartup;
            // Requests too close to the last start are refused: with MinInterval 0.1 and the last
            // start at 10.00, a request at 10.05 fails and one at 10.12 succeeds.
            if (_recentPlayTime + _soundQueueProto.MinInterval > time){ 
                audioSource = null;
                return false;
            }

            AudioSource prepared = null;
            if (_preparedSourceStack.Count > 0)
            {
                prepared = _preparedSourceStack.Pop();
            }
            else if (_soundQueueProto.PreferRecentPlay)
            {
                prepared = _playingList.First.Value;
                prepared.Stop();

                _playingList.RemoveFirst();
            }

            if (prepared != null)
            {
                // Either path appends the source as newest, so a reused source moves to the end.
                _playingList.AddLast(prepared);
                audioSource = prepared;
                return true;
            }

            audioSource = null;
            return false;
        }

        private void Update()
        {
            if (_playingList.Count == 0)
            {
                return;
            }

            foreach (var audioSource in _cachedAudioSourceList)
            {
                // A looping source keeps isPlaying true and never returns to the stack on its own.
                if (audioSource.isPlaying == false && _playingList.Contains(audioSource))
                {
                    _playingList.Remove(audioSource);
                    _preparedSourceStack.Push(audioSource);
                }
            }
        }

        public void ChangeVolume(float targetVolume, float changeDuration = 0f)
        {
            // Tween 기능 미지원
            if (changeDuration > 0f)
            {
                return;
            }

            _curVolume = targetVolume;
            foreach (var audioSource in _cachedAudioSourceList)
            {
                audioSource.volume = targetVolume;
            }
        }

        public void Mute(bool mute)
        {
            _isMute = mute;
            foreach (var audioSource in _cachedAudioSourceList)
            {
                audioSource.mute = mute;
            }
        }
    }
}
