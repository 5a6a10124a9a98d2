/*
 * Browses Spine skeletons at runtime through two IMGUI scroll lists. The upper list holds skeleton
 * names, read once from .asset files in a fixed project folder. Clicking one loads the
 * SkeletonDataAsset of that name from Resources under World/Spines. The asset is assigned to the
 * SkeletonAnimation, the component is reset, and the lower list is refilled with the skeleton's
 * animation names. Clicking an animation loops it on track 0. Spine events are logged as warnings
 * with their name and float value.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.IO;

public class SpineViewerController : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation _SkeletonAnimation = null;

    /// <summary>
    /// Filled once in Start, from the folder scan.
    /// </summary>
    private List<string> _spineNameList = new List<string>();
    /// <summary>
    /// Refilled each time a skeleton is chosen.
    /// </summary>
    private List<string> _spineAniList = new List<string>();

    /// <summary>
    /// Scroll offset of the upper, skeleton-name list.
    /// </summary>
    private Vector2 _boneListScrollPos = default(Vector2);
    private Vector2 _aniListScrollPos = default(Vector2);

    void Start()
    {
        _spineNameList = _GetSpinePrefabFileList();

        if (_SkeletonAnimation != null)
        {
            // Covers the state that exists at Start; _SetSpine attaches the handler again after
            // each reset.
            _SkeletonAnimation.state.Event += _OnSkeletonAnimationEventRaised;
        }
    }

    void _OnSkeletonAnimationEventRaised(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        Debug.LogWarning(string.Format("NAME:{0} FLOAT:{1}", e.Data.Name, e.Float));
    }

    void _SetSpine(string spineName)
    {
        if (_SkeletonAnimation == null)
        {
            Debug.LogError("SPINE_NOT_ATTACHED. CHECK StageSpace INSPECTOR!");
            return;
        }

        // Find Asset.
        string path = string.Format("World/Spines/{0}", spineName);
        // Resources paths are relative to a Resources folder. The name from the file scan matches
        // because that scan reads the Resources/World/Spines folder.
        UnityEngine.Object tobj = Resources.Load(path);

        // Test asset.
        SkeletonDataAsset asset = tobj as SkeletonDataAsset;
        if (asset == null)
        {
            Debug.LogError(string.Format("SPINE_NOT_FOUND. PATH:{0}", path));
            return;
        }

        _SkeletonAnimation.skeletonDataAsset = asset;
        // Reset builds a new animation state for the new asset, which is why the event handler is
        // attached again below.
        _SkeletonAnimation.Reset();

        if (_SkeletonAnimation != null)
        {
            _SkeletonAnimation.state.Event += _OnSkeletonAnimationEventRaised;
        }

        _spineAniList.Clear();
        // Animation names come from the new state's skeleton data, so the lower list always
        // matches the skeleton just loaded.
        foreach (Spine.Animation ani in _SkeletonAnimation.state.Data.skeletonData.Animations)
        {
            Debug.LogWarning(ani.Name);
            _spineAniList.Add(ani.Name);
        }
    }

    void _PlayAnimation(string aniName)
    {
        if (_SkeletonAnimation == null)
        {
            return;
        }

        // Setting track 0 replaces whatever was playing, and true makes the chosen animation loop.
        _SkeletonAnimation.state.SetAnimation(0, aniName, true);
        Spine.TrackEntry trackEntry = _SkeletonAnimation.state.GetCurrent(0);
        if (trackEntry == null)
        {
            return;
        }
    }

    void OnGUI()
    {
        // SPINE LIST.
        _boneListScrollPos = GUI.BeginScrollView(new Rect(0, 0, 220, Screen.height/2 - 10), _boneListScrollPos, new Rect(0, 0, 0, _spineNameList.Count * 22));
        Rect boneListRect = new Rect(0, 0, 200, 20);
        foreach (string one in _spineNameList)
        {
            if (GUI.Button(boneListRect, one))
            {
                _SetSpine(one);
            }

            // Buttons are 20 pixels tall, so each 22-pixel step leaves a 2-pixel gap.
            boneListRect.y += 22;
        }
        GUI.EndScrollView();

        // ANIMATION LIST.
        _aniListScrollPos = GUI.BeginScrollView(new Rect(0, Screen.height/2, 220, Screen.height/2), _aniListScrollPos, new Rect(0, 0, 0, _spineAniList.Count * 22));
        Rect aniListRect = new Rect(0, 0, 200, 20);
        foreach (string one in _spineAniList)
        {
            if (GUI.Button(aniListRect, one))
            {
                _PlayAnimation(one);
            }
            aniListRect.y += 22;
        }
        GUI.EndScrollView();
    }

    /// <summary>
    /// Spines/ 폴더 내부에 포함된 파일 리스트를 가져온다.
    /// </summary>
    /// <returns></returns>
    List<string> _GetSpinePrefabFileList()
    {
        try
        {
            List<string> result = new List<string>();
            
            // This path is relative to the process working directory. If the folder is missing,
            // Directory.GetFiles throws DirectoryNotFoundException and the catch below returns an
            // empty list.
            string path = "Assets/_ProjectD/Resources/World/Spines/";
            string[] fileNames = Directory.GetFiles(path, "*.asset");
            foreach (string file in fileNames)
            {
                // GetFiles returns names that start with the given path, so removing the prefix
                // and every ".asset" leaves the bare name. For example,
                // "Assets/_ProjectD/Resources/World/Spines/hero.asset" becomes "hero".
                string fileName = file.Replace(path, string.Empty);
                fileName = fileName.Replace(".asset", string.Empty);
                result.Add(fileName);
            }

            return result;
        }
        catch (Exception)
        {
            // Any failure gives an empty list, which leaves the upper scroll list with no buttons.
            return new List<string>();
        }
    }
}
