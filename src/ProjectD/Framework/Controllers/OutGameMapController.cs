/*
 * Sets up the out-game map screen. For each ContentsType with a matching child under Landscape, it
 * clones a menu template from a prefab, wires the clone to the WindowManager and to this
 * controller, and stores it by the type's name. Those menus are hidden whenever the WindowManager
 * reports an open window, through its OnChangeWindowDepth event. Separately, it places up to three
 * characters on OutGameCharPreset children: leader presets get the user's leader and the rest get
 * shuffled other characters. This placement is redone when the dummy leader setting changes.
 * BindWindowManager should run before BindOutGameMenu, because each menu receives the manager when
 * it is bound.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Telreto.ProjectD.Content.Controllers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Framework.Controllers
{
    public class OutGameMapController : BaseBehaviour
    {
        WindowManager _windowManager;
        Transform _MenuTemplatePanel;

        /// <summary>
        /// Caps how many presets receive a character.
        /// </summary>
        readonly int MAX_OUTMENU_CHARACTER = 3;

        ///out menu window button group
        Dictionary<string, OutGameMenuController> _outGameMenuWindowDict = new Dictionary<string, OutGameMenuController>();
        List<OutGameCharController> _outGameCharCtrls = new List<OutGameCharController>();
        float[] _autoPatrolPosArr = new float[] { 0f, 22f, -22f };

        /// <summary>
        /// Presets are filled leader-first, so the first controller belongs to a leader preset
        /// whenever one exists; null before any character is bound.
        /// </summary>
        public OutGameCharController LeaderCharController
        {
            get
            {
                if (_outGameCharCtrls.Count > 0)
                    return _outGameCharCtrls[0];

                return null;
            }
        }
		
		protected override void _OnAwake()
        {
            EventManager.RegisterEvent<ConfigChanged>(_OnConfigChanged);
        }

        protected override void _OnDestroy()
        {
            EventManager.UnregisterEvent<ConfigChanged>(_OnConfigChanged);
            
            if (_windowManager != null)
            {
                // Unsubscribing stops the manager from calling into this destroyed component.
                _windowManager.OnChangeWindowDepth -= _RefreshWindowDepth;
            }
        }

        void _OnConfigChanged(ConfigChanged ev)
        {
            // Only the dummy leader setting triggers a rebuild of the map characters.
            if (ev.SettingKey == UserSetting.DUMMY_LEADER_ID)
            {
                BindOutGameCharacter();
            }
        }
        
        public void BindWindowManager(WindowManager windowManager)
        {
            _windowManager = windowManager;
			
			_windowManager.OnChangeWindowDepth += _RefreshWindowDepth;
        }
        
        void _RefreshWindowDepth()
        {
            // One check covers all menus: any open window hides every menu, and they reappear once
            // none is open.
            bool hasOpenWindow = _windowManager.HasOpenWindow();
			foreach (KeyValuePair<string, OutGameMenuController> pair in _outGameMenuWindowDict)
            {
				pair.Value.gameObject.SetActive(!hasOpenWindow);
			}
        }

        public void BindOutGameMenu(Transform templatePanel)
        {
            _MenuTemplatePanel = templatePanel;

            // Every ContentsType is tried; types without a matching scene child are skipped inside
            // _BindMenuAndTemplate.
            Array contentsList = Enum.GetValues(typeof(ContentsType));
            
            foreach (ContentsType contentsType in contentsList)
            {
                _BindMenuAndTemplate(contentsType);
            }
        }

        public void BindOutGameCharacter()
        {
            List<OutGameCharModel> outGameCharModels = ModelManager.Instance.UserModel.OutGameCharModels;
            var randomCharIDs = new List<string>();

            OutGameCharModel mainChar = ModelManager.Instance.UserModel.LeaderCharModel;

            // A new list per call, so the list and LeaderCharController reflect only this binding,
            // while controller components on presets are reused.
            _outGameCharCtrls = new List<OutGameCharController>();

            // Candidates for non-leader slots are every character except the leader.
            foreach(var char_model in outGameCharModels)
            {
                if (mainChar.CharID.Equals(char_model.CharID) == false)
                {
                    randomCharIDs.Add(char_model.CharID);
                }
            }

            Shuffle(ref randomCharIDs);

			// Slots filled = min(model count, 3), further limited by how many presets exist: with
			// 5 models, one of them the leader, and 3 presets, the leader plus the first two
			// shuffled IDs appear.
			int maxCharCount = outGameCharModels.Count > MAX_OUTMENU_CHARACTER ? MAX_OUTMENU_CHARACTER : outGameCharModels.Count;
			
            var outMenuCharPreset = GetComponentsInChildren<OutGameCharPreset>();

            // Sorting on IsLeader descending puts leader presets first, so they are filled before
            // the cap is reached.
            var orderedPreset = outMenuCharPreset.OrderByDescending(preset => preset.IsLeader);

            int index = 0;
            int subIndex = 0;
            foreach (OutGameCharPreset preset in orderedPreset)
            {
                // Presets past the cap are left untouched.
                if (index >= maxCharCount)
                    break;

                string charID = string.Empty;

                if (preset.IsLeader == true)
                {
                    charID = mainChar.CharID; //leader
                }
                else
                {
                    // subIndex advances only on non-leader presets, taking shuffled IDs in order.
                    charID = randomCharIDs[subIndex++];  //random character
                }
                
                OutGameCharController outGameChar = _CreateOutGameCharacter(preset, charID);
                outGameChar.Prepare();
                
                index++;
            }
        }

        OutGameCharController _CreateOutGameCharacter(OutGameCharPreset outGameCharPreset, string charID)
        {
            if (outGameCharPreset == null)
                return null;

            GameObject presetObj = outGameCharPreset.transform.gameObject;

            OutGameCharController outGameCharCtrl;
            // The controller is added and configured from its preset only once per preset object;
            // later rebinds only change the bound character.
            if (presetObj.GetComponent<OutGameCharController>() == null)
            {
                outGameCharCtrl = presetObj.AddComponent<OutGameCharController>();
                outGameCharCtrl.ApplyPreset(outGameCharPreset);
            }

            outGameCharCtrl = presetObj.GetComponent<OutGameCharController>();
            outGameCharCtrl.BindCharacter(charID);
            _outGameCharCtrls.Add(outGameCharCtrl);

            return outGameCharCtrl;
        }

        static void Shuffle<T>(ref List<T> list)
        {
            // Fisher–Yates: each pass swaps position n with a random index 0..n, so every ordering
            // is equally likely; lists of zero or one item are unchanged.
            var random = new System.Random();

            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = random.Next(n + 1);
                T temp = list[k];
                list[k] = list[n];
                list[n] = temp;
            }
        }
		
        void _BindMenuAndTemplate(ContentsType contentsType)
        {
            string menuKey = contentsType.ToString();
            // Already bound menus are skipped, so repeated BindOutGameMenu calls add no
            // duplicates.
            if(_outGameMenuWindowDict.ContainsKey(menuKey))
                return;

			// The menu anchor is looked up at Landscape/<type name>/Chunk; a missing Landscape or
			// type child skips that type without error.
			Transform landscape = transform.FindChild("Landscape");
			if (landscape == null)
				return;

            Transform target = landscape.FindChild(menuKey);

            if (target == null)
                return;

            target = target.FindChild("Chunk");

            OutGameMenuController outMenuTemplate = null;
            
            if (_TryMakeOutGameMenuTemplate(out outMenuTemplate) == false)
                return;
            
            outMenuTemplate.name = string.Format("MenuTemplate:{0}", menuKey);

            outMenuTemplate.SetMenuChunkTransform(target);

            outMenuTemplate.BindWindowManager(_windowManager);

            outMenuTemplate.BindOutMapController(this);

            // Registered only after setup succeeds, so the dictionary holds fully bound menus.
            _outGameMenuWindowDict.Add(menuKey, outMenuTemplate);

            _BindMenuClickEvent(contentsType);
        }

        bool _TryMakeOutGameMenuTemplate(out OutGameMenuController outMenuCtrl)
        {
            // The prefab key comes from app config; a failed load returns false with a null
            // controller, and the caller skips that menu.
            string templateKey = StaticSingleton<AppConfig>.Instance.OutGameMenuTemplate;
            
            GameObject templateObj;

            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(templateKey, out templateObj) == false)
            {
                outMenuCtrl = null;
                return false;
            }

            // A new clone is made for each menu from the prefab, with _MenuTemplatePanel passed to
            // CloningHelper, and the clone gets its own OutGameMenuController.
            Transform menuTemplateTr = CloningHelper.Clone(_MenuTemplatePanel, templateObj.transform);
            outMenuCtrl = menuTemplateTr.gameObject.AddComponent<OutGameMenuController>();

            return true;
        }

        void _BindMenuClickEvent(ContentsType contentsType)
        {
            string menuKey = contentsType.ToString();

            OutGameMenuController outMenuTempalte = null;
            if (_outGameMenuWindowDict.TryGetValue(menuKey, out outMenuTempalte) == false)
                return;
            // The menu gets the type name as its setting key, along with the type itself.
            outMenuTempalte.BindSettingKey(menuKey, contentsType);
        }
        
        /// <summary>
        /// Acts like a tap on that menu's button; types with no bound menu are ignored.
        /// </summary>
        public void OpenGameMenu(ContentsType contentsType)
        {
            string menuKey = contentsType.ToString();

            OutGameMenuController outMenuTempalte = null;
            if (_outGameMenuWindowDict.TryGetValue(menuKey, out outMenuTempalte) == false)
                return;
            
            outMenuTempalte.OnClickedMenuButton();
        }
    }
}
