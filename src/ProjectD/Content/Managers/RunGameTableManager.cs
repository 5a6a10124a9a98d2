/*
 * Loads the run game's seven JSON data tables from text resources into a static singleton and
 * exposes each one through a read-only property. LoadTables must run before the properties are
 * read, and any table whose text fails to load stays null. Four tables then build their primary
 * dictionaries, and the text table is also registered with StringHelper.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Content.Singletons;
using Telreto.ProjectD.Content.Protos;

using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Managers
{
    public class RunGameTableManager : StaticSingleton<RunGameTableManager>
	{
		private RunnerTable _runnerTable = null;
        private MissionTable _missionTable = null;

		private RunGameTextTable _runGameTextTable = null;
        private RunnerFaceTable _runnerFaceTable = null;

        private EnemyTable _enemyTable = null;
        private EnemyPatternTable _patternTable = null;
		private PatternSetTable _patternSetTable = null;

		public void LoadTables()
		{
			// Each load is independent, so one missing file does not stop the rest; the face,
			// pattern set and mission tables build no primary dictionary.
			if (_TryLoadTable("RunGameText/runner_table.json", out _runnerTable) == true)
			{
				_runnerTable.MakePrimaryDict();
			}
            
            if (_TryLoadTable("RunGameText/text_table.json", out _runGameTextTable) == true)
			{
				_runGameTextTable.MakePrimaryDict();
				// Registered only after its primary dictionary has been built.
				StringHelper.SetTextFindable(_runGameTextTable);
            }

			if (_TryLoadTable("RunGameText/face_table.json", out _runnerFaceTable) == true)
			{
			}

            if (_TryLoadTable("RunGameText/enemy_table.json", out _enemyTable) == true)
			{
				_enemyTable.MakePrimaryDict();
			}

            if (_TryLoadTable("RunGameText/pattern_table.json", out _patternTable) == true)
			{
				_patternTable.MakePrimaryDict();
			}

			if (_TryLoadTable("RunGameText/pattern_set_table.json", out _patternSetTable) == true)
			{
			}

            if (_TryLoadTable("RunGameText/mission_table.json", out _missionTable) == true)
            {
            }
		}

		public RunnerTable RunnerTable { get => _runnerTable; }
        public MissionTable MissionTable { get => _missionTable; }

		public RunGameTextTable RunGameTextTable { get => _runGameTextTable; }
		public RunnerFaceTable RunnerFaceTable { get => _runnerFaceTable; }

        public EnemyTable EnemyTable { get => _enemyTable; }
		public EnemyPatternTable EnemyPatternTable { get => _patternTable; }
		public PatternSetTable PatternSetTable { get => _patternSetTable; }

		private bool _TryLoadTable<T>(string tablePath, out T outT) where T : class
		{
			// True means only that the text was found; the table is whatever
			// JsonObjectMapper.Deserialize returns for it.
			if (ResourceManager.Instance.TryLoadText(tablePath, out string textAsset))
			{
				outT = JsonObjectMapper.Deserialize<T>(textAsset);
				return true;
			}

			// The out parameter must be assigned on every path, so a failed load sets it to null.
			outT = null;
			return false;
		}
	}
}
