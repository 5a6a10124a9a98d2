/*
 * Holds the data one battle needs, built from a StageProto. MakeByStageProto creates an empty
 * model, and _SetStageProto copies the teams, party members, enemies, enemy-to-wave mapping and
 * time limit. It then resolves the map file name through the battle table. Spawning code reads the
 * enemies per wave or all at once, and SaveTo writes the model as JSON into a platform-dependent
 * folder.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    public class InGameDataModel
    {
        private string _battleID = string.Empty;                                    // stageTable에서 배틀(맵 파일 이름이 들어있는 테이블)을 알아낸다.
        private string _mapFileName = string.Empty;
        private int _stageTimeLimit;
        private List<TeamModel> _teamModels = new List<TeamModel>();
        /// <summary>
        /// Copied from the stage proto's party members; GetAlivePartyMemberIds reads the values.
        /// </summary>
        private Dictionary<string, CharacterModel> _partyMemberChars = new Dictionary<string, CharacterModel>();
        private Dictionary<string, CharacterModel> _enemyChars = new Dictionary<string, CharacterModel>();
        /// <summary>
        /// Maps an enemy key in _enemyChars to the name of the wave it belongs to.
        /// </summary>
        private Dictionary<string, string> _enemyWaveDict = new Dictionary<string, string>();

        public InGameDataModel() { }

        #region Properties
        public string MapPrefabPath             // 맵 경로를 만들어 제공해준다.
        {
            get
            {
                return StaticSingleton<AppConfig>.Instance.GetMapPrefabPath(_mapFileName);
            }
        }
        public string MapFileName
        {
            get { return _mapFileName; }
        }
        public List<TeamModel> TeamModels { 
            get { return _teamModels; } 
        }
        public Dictionary<string, CharacterModel> PartyMemberChars
        {
            get { return _partyMemberChars; }
        }
        public Dictionary<string, CharacterModel> EnemyChars
        {
            get { return _enemyChars; }
        }
        public int StageLimitTime
        {
            get { return _stageTimeLimit; }
        }
        #endregion

        #region Public Methods
        public List<string> GetAlivePartyMemberIds()
        {
            List<string> partyMemberIds = new List<string>();
            foreach(KeyValuePair<string, CharacterModel> pair in _partyMemberChars)
            {
                // Members at 0 or less health are left out; the list holds each model's
                // CharacterID, not the dictionary key.
                if (pair.Value.HealthPoint <= 0)
                    continue;
                partyMemberIds.Add(pair.Value.CharacterID);
            }
            return partyMemberIds;
        }
        #endregion

        #region Static Setup Methods
        /// <summary>
        /// StageProto로 부터 Model을 만듭니다.
        /// </summary>
        public static InGameDataModel MakeByStageProto(StageProto stageProto)
        {
            // If the proto fails to prepare, the returned model stays empty with an empty map file
            // name, since the fallback name is set only after a successful copy.
            InGameDataModel dataModel = new InGameDataModel();
            dataModel._SetStageProto(stageProto);
            return dataModel;  
        }
        
        public static bool TryLoadFromPath(string path, out InGameDataModel outModel)
        {
            outModel = null;
            return (outModel != null ? true : false);
        }

        private void _SetStageProto(StageProto stageProto)
        {
            if (!stageProto.TryPrepare()) return;

            _battleID = stageProto.BattleID;

            // Each collection is cleared before copying, so a second call replaces the contents
            // instead of adding to them.
            _teamModels.Clear();
            _teamModels.AddRange(stageProto.TeamModels);

            _partyMemberChars.Clear();
            foreach(KeyValuePair<string, CharacterModel> pair in stageProto.PartyMemberCharModels)
            {
                _partyMemberChars.Add(pair.Key, pair.Value);
            }

            _enemyChars.Clear();
            foreach (KeyValuePair<string, CharacterModel> pair in stageProto.EnemyModels)
            {
                _enemyChars.Add(pair.Key, pair.Value);
            }

            _enemyWaveDict.Clear();
            foreach(KeyValuePair<string, string> pair in stageProto.EnemyWaveDict)
            {
                _enemyWaveDict.Add(pair.Key, pair.Value);
            }

            _stageTimeLimit = stageProto.StageLimitTime;

            // Runs last because it needs _battleID, set above.
            _RefreshMapFileName();
        }

        private void _RefreshMapFileName()
        {
            BattleProto proto;
            BattleTable battleTable = TableManager.Instance.BattleTable;
            // A missing battle proto and an empty MapThemeID both fall back to "pav_map_01".
            if (!battleTable.TryGetProto(_battleID, out proto))
            {
                _mapFileName = "pav_map_01";
                return;
            }
            _mapFileName = proto.MapThemeID;
            if(string.IsNullOrEmpty(_mapFileName))
            {
                _mapFileName = "pav_map_01";
            }
        }
        #endregion

        public void SaveTo(string path)
        {
            string documentsPath = pathForDocumentsFile(path);
            // Serialized by JsonObjectMapper; FileMode.Create makes the file or truncates an
            // existing one.
            string contents = JsonObjectMapper.Serialize(this);
            Debug.LogError(documentsPath);
            FileStream file = new FileStream(documentsPath, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(file);
            sw.WriteLine(contents);
            // Closing the writer flushes the text before the file stream is closed.
            sw.Close();
            file.Close();
        }

        public string pathForDocumentsFile(string filename)
        {
            // Each branch takes a parent folder of a Unity path and joins the file name to it. On
            // iOS the last five characters of dataPath are dropped first: "/a/b/Data" becomes
            // "/a/b", then "/a", giving "/a/Documents/" plus the file name.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
                path = path.Substring(0, path.LastIndexOf('/'));
                return Path.Combine(Path.Combine(path, "Documents"), filename);
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                // Android uses the folder above persistentDataPath, and other platforms the folder
                // above dataPath.
                string path = Application.persistentDataPath;
                path = path.Substring(0, path.LastIndexOf('/'));
                return Path.Combine(path, filename);
            }
            string path2 = Application.dataPath;
            path2 = path2.Substring(0, path2.LastIndexOf('/'));
            return Path.Combine(path2, filename);
        }

        #region Wave Spawn
        public bool TryGetAllEnemies(out List<CharacterModel> outEnemies)
        {
            // Copies every enemy regardless of wave, in dictionary order, and always returns true.
            outEnemies = new List<CharacterModel>();
            foreach (KeyValuePair<string, CharacterModel> pair in _enemyChars)
                outEnemies.Add(pair.Value);
            return true;
        }

        public bool TryGetCurrentWaveEnemies(WaveModel useWaveModel, out List<CharacterModel> outEnemies)
        {
            outEnemies = new List<CharacterModel>();
            // A null wave returns false with an empty list.
            if (useWaveModel == null) return false;
            string useWaveName = useWaveModel.WaveName;
            foreach (KeyValuePair<string, string> pair in _enemyWaveDict)
            {
                if (pair.Value != useWaveName) continue;
                // Wave entries whose key has no enemy model are skipped; a wave with no matches
                // still returns true with an empty list.
                if (!_enemyChars.ContainsKey(pair.Key)) continue;
                outEnemies.Add(_enemyChars[pair.Key]);
            }
            return true;
        }
        #endregion
    }
}
