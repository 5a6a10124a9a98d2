/*
 * Maps each Face value to a skeleton attachment name and passes that name to a SpineFaceHelper,
 * which changes the displayed face. Start initialises the helper with the string "face", the
 * Normal attachment and the SkeletonAnimation. After that, RunFace plays a mapped attachment using
 * the duration most recently set through SetDuration.
 */
using System.Collections.Generic;
using UnityEngine;

using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Examples
{
    public class FaceExample : MonoBehaviour
    {
        // spine helper.
        public SpineFaceHelper FaceHelper = null;

        // skeleton components.
        public SkeletonAnimation Animation = null;

        // skeleton and actual attachment name.
        Dictionary<Face, string> _faceToAttachmentName = new Dictionary<Face, string>()
        {
            {Face.Normal, "face01" },
            {Face.ClosingEyes, "face02" },
            {Face.Smiling, "face03" },
            {Face.Pained, "face04" },
            {Face.Angry, "face05" },
            {Face.Feared, "face06" },
        };
               
        // faceplay
        float _duration = 0.5f;

        public void Start ()
        {
            // initiate.
            FaceHelper.Init("face", _faceToAttachmentName[Face.Normal], Animation);           
        }

        public void SetDuration(float duration)
        {
            _duration = duration;
        }

        public void RunFace (Face face)
        {
            // The indexer throws KeyNotFoundException for any Face value without an entry in the
            // table above.
            string attachmentName = _faceToAttachmentName[face];
            FaceHelper.PlayFace(attachmentName, _duration, false);            
        }
    }
}
