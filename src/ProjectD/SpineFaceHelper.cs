/*
 * Shows a temporary face attachment in one Spine skeleton slot for a given time, then puts the
 * default attachment back. PlayFace starts a coroutine that sets the face, waits, and restores the
 * default only if the slot still shows that face. OnDisable performs the same restore at once.
 * _isPlaying makes non-forced requests give way to the current face, while forced requests stop it
 * and start over.
 */
using UnityEngine;
using System.Collections;

namespace Telreto.ProjectD
{
    public class SpineFaceHelper : MonoBehaviour
    {
        public string SlotName;
        public string DefaultAttachmentName;
        public SkeletonAnimation Animation;

        private bool _isPlaying = false;
        /// <summary>
        /// The face set by the running coroutine. OnDisable uses it to tell whether the slot still
        /// shows that face.
        /// </summary>
        private string _playingAttachmentName;

        public bool IsPlaying
        {
            get { return _isPlaying; }
        }

        public void Init(string slotName, string defaultAttachmentName, SkeletonAnimation animation)
        {
            SlotName = slotName;
            DefaultAttachmentName = defaultAttachmentName;
            Animation = animation;
        }

        /// <summary>
        /// The request is dropped when the object is inactive or the slot has no such attachment. A
        /// non-forced call while a face is showing is also ignored.
        /// </summary>
        public void PlayFace(string attachmentName, float duration, bool forced = false)
        {
            if (this.gameObject.activeInHierarchy == false)
            {
                return;
            }

            if (Animation.skeleton.GetAttachment(SlotName, attachmentName) == null)
            {
                return;
            }

            if (forced == true)
            {
                if (_isPlaying == true)
                {
                    // This stops every coroutine on this component, not just the face coroutine.
                    StopAllCoroutines();
                }

                _isPlaying = false;
            }

            if (_isPlaying == false)
            {
                _isPlaying = true;
                _playingAttachmentName = attachmentName;

                StartCoroutine(_PlayFace(attachmentName, duration));
            }
        }

        private void OnDisable()
        {
            // Unity stops coroutines on disable, so the playing face is ended here.
            if (_isPlaying == true)
            {
                if (_GetCurrentAttachementName() == _playingAttachmentName)
                {
                    Animation.skeleton.SetAttachment(SlotName, DefaultAttachmentName);
                }

                _isPlaying = false;
            }
        }

        private IEnumerator _PlayFace(string attachmentName, float duration)
        {
            Animation.skeleton.SetAttachment(SlotName, attachmentName);

            yield return new WaitForSeconds(duration);

            string curName = _GetCurrentAttachementName();

            // If something else changed the slot during the wait, that attachment is left in
            // place.
            if (curName == attachmentName)
            {
                Animation.skeleton.SetAttachment(SlotName, DefaultAttachmentName);
            }

            _isPlaying = false;
        }

        private string _GetCurrentAttachementName()
        {
            var slot = Animation.skeleton.FindSlot(SlotName);

            // A missing slot or an empty slot yields an empty string, which matches no face set
            // through PlayFace.
            if (slot == null || slot.attachment == null)
            {
                return string.Empty;
            }

            var attachmentName = slot.attachment.Name;

            return attachmentName;
        }
    }
}
