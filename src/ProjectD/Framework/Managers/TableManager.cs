/*
 * Loads the game's JSON data tables and exposes each one through a read-only property on a
 * singleton. The text table is loaded first, both at start-up and again at the head of
 * AsyncLoadAllTables, and is registered with StringHelper. AsyncLoadAllTables then loads the
 * remaining tables one by one in a fixed order and mostly waits a frame between loads. It reports
 * one LoadingStatus through its callback. Every table goes through _TryLoadBaseTable, which reads
 * the text, deserializes it through _TryLoadTable and then asks the table to prepare itself; a
 * failure at any step gives null.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Telreto.ProjectD.Framework.Managers {
    using Configs;
    using Events;
    using Types;

    using Tables;

    public class TableManager : BehaviourSingleton<TableManager> {
        AniDataTable _aniDataTable;
        SkillElementalTable _skillElementalTable;
        /// <summary>
        /// Starts as an empty table, so TraitTable is not null before AsyncLoadAllTables runs; a
        /// failed trait load later replaces it with null through the out parameter.
        /// </summary>
        TraitTable _traitTable = new TraitTable();
        ImmuneTable _immuneTable;
        AoeTable _aoeTable;
        EffectTable _effectTable;
        ElementEffectIDConventionTable _elementEffectIDConventionTable;
        DropTable _dropTable;
        ElementalTable _elementalTable;
        SkillUnlockTable _skillUnlockTable;
        SkillLevelUpTable _skillLevelUpTable;
        ActionTypeDataTable _actionTypeDataTable;
        GearTable _gearTable;
        EmbargoTable _embargoTable;
        VipTable _vipTable;
        ItemTable _itemTable;
        WorldMapTable _worldMapTable;
        ExpTable _expTable;
        MemoryRequireTable _memoryRequireTable;
        CharRankUpTable _charRankUpTable;
        MoneyExchangeTable _moneyExchangeTable;
        QuestTable _questTable;
        AssaultTable _assaultTable;

        BattleTable _battleTable;

        CharacterTable _characterTable;
        CharacterFaceTable _characterFaceTable;

        EncounterTable _encounterTable;
        TitanTable _titanTable;

        /// <summary>
        /// Registration on wake and unregistration in _OnDestroy must stay paired.
        /// </summary>
        protected override void _OnAwake () {
            _RegisterPrerequisiteBehaviour ();
        }

        protected override void _OnDestroy () {
            _UnregisterPrerequisiteBehaviour ();
        }

        /// <summary>
        /// Start-up needs only the essential tables. On failure it reports FAILED and plays no
        /// sound. On success it raises a sound event for the configured intro sound ID, passing 0f,
        /// and then reports SUCCEEDED.
        /// </summary>
        protected override IEnumerator _OnStart (System.Action<StartState> onResult) {
            if (!_TryLoadEssentialTables ()) {
                onResult (StartState.FAILED);
                yield break;
            }

            ObjectEventManager.RaiseEvent (new SoundPlayObjectEvent (StaticSingleton<AppConfig>.Instance.IntroSoundID, 0f));

            onResult (StartState.SUCCEEDED);
        }

        /// <summary>
        /// Only the text table counts as essential here; both _OnStart and AsyncLoadAllTables call
        /// this before anything else.
        /// </summary>
        private bool _TryLoadEssentialTables () {
            AppConfig appConfig = StaticSingleton<AppConfig>.Instance;

            if (!_TryLoadTextTable (appConfig.TextTablePath)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Coroutine that calls onResult once per run, with either Failed or Succeed. A required
        /// table that fails ends the run at once: tables before it stay assigned, its own field
        /// becomes null and later fields keep their old values. For example, if the effect table
        /// fails, the character through skill elemental tables stay set, _effectTable is null and
        /// the rest are untouched.
        /// </summary>
        public IEnumerator  AsyncLoadAllTables (System.Action<LoadingStatus> onResult) {
            if (!_TryLoadEssentialTables ()) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            // Waiting one frame between loads spreads the work over several frames instead of
            // stalling a single one.
            yield return null;

            AppConfig appConfig = StaticSingleton<AppConfig>.Instance;

            if (!_TryLoadBaseTable (appConfig.CharacterTablePath, out _characterTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.CharLevelupExpTablePath, out _expTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.MemoryRequireTablePath, out _memoryRequireTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.CharRankupTablePath, out _charRankUpTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.SkillElementalTablePath, out _skillElementalTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.EffectTablePath, out _effectTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.ElementEffectIDConventionTable, out _elementEffectIDConventionTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.AreaOfEffectTablePath, out _aoeTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.DropTablePath, out _dropTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.TitanTablePath, out _titanTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.ElementalTablePath, out _elementalTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.CharacterFaceTablePath, out _characterFaceTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.ItemTablePath, out _itemTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.WorldMapTablePath, out _worldMapTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.BattleTablePath, out _battleTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.VipTablePath, out _vipTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.EncounterTablePath, out _encounterTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.AniDataTablePath, out _aniDataTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.QuestTablePath, out _questTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.MoneyExchangeTablePath, out _moneyExchangeTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            // A missing or unpreparable embargo table does not fail loading; an empty EmbargoTable
            // takes its place, so EmbargoTable is not null once loading passes this point.
            if (!_TryLoadBaseTable (appConfig.EmbargoTablePath, out _embargoTable)) {
                _embargoTable = new EmbargoTable ();
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.AssaultTablePath, out _assaultTable)) {
            }
            
            yield return null;

            if (!_TryLoadBaseTable (appConfig.TraitTablePath, out _traitTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            if (!_TryLoadBaseTable (appConfig.ImmuneTablePath, out _immuneTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            yield return null;

            // From here to the end the loads run within the same frame, with no yield between
            // them.
            if (!_TryLoadBaseTable (appConfig.SkillUnlockTablePath, out _skillUnlockTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            if (!_TryLoadBaseTable (appConfig.SkillLevelUpTablePath, out _skillLevelUpTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            if (!_TryLoadBaseTable (appConfig.ActionTypeDataTablePath, out _actionTypeDataTable)) {
                onResult (LoadingStatus.Failed);
                yield break;
            }

            if (!_TryLoadBaseTable (appConfig.GearTablePath, out _gearTable)) {
            }


            onResult (LoadingStatus.Succeed);
        }

        /// <summary>
        /// Each getter returns its field as it stands, so a table is null until AsyncLoadAllTables
        /// has assigned it, except TraitTable, which starts out empty.
        /// </summary>
        public AniDataTable AniDataTable {
            get { return _aniDataTable; }
        }

        public SkillElementalTable SkillElementalTable {
            get { return _skillElementalTable; }
        }

        public TraitTable TraitTable {
            get { return _traitTable; }
        }

        public ImmuneTable ImmuneTable {
            get { return _immuneTable; }
        }

        public AoeTable AoeTable {
            get { return _aoeTable; }
        }

        public EffectTable EffectTable {
            get { return _effectTable; }
        }

        public ElementEffectIDConventionTable ElementEffectIDConventionTable {
            get { return _elementEffectIDConventionTable; }
        }

        public DropTable DropTable {
            get { return _dropTable; }
        }

        public ElementalTable ElementalTable {
            get { return _elementalTable; }
        }

        public SkillUnlockTable SkillUnlockTable {
            get { return _skillUnlockTable; }
        }

        public SkillLevelUpTable SkillLevelUpTable {
            get { return _skillLevelUpTable; }
        }

        public ActionTypeDataTable ActionTypeDataTable {
            get { return _actionTypeDataTable; }
        }

        public GearTable GearTable {
            get { return _gearTable; }
        }

        public EmbargoTable EmbargoTable {
            get { return _embargoTable; }
        }

        public VipTable VipTable {
            get { return _vipTable; }
        }

        public ItemTable ItemTable {
            get { return _itemTable; }
        }

        public WorldMapTable WorldMapTable {
            get { return _worldMapTable; }
        }

        public ExpTable ExpTable {
            get { return _expTable; }
        }

        public MemoryRequireTable MemoryRequireTable {
            get { return _memoryRequireTable; }
        }

        public CharRankUpTable CharRankUpTable {
            get { return _charRankUpTable; }
        }

        public MoneyExchangeTable MoneyExchangeTable {
            get { return _moneyExchangeTable; }
        }

        public QuestTable QuestTable {
            get { return _questTable; }
        }

        public AssaultTable AssaultTable {
            get { return _assaultTable; }
        }

        public BattleTable BattleTable {
            get { return _battleTable; }
        }

        public CharacterTable CharacterTable {
            get { return _characterTable; }
        }

        public CharacterFaceTable CharacterFaceTable {
            get { return _characterFaceTable; }
        }

        /// <summary>
        /// Assigned only by _TryLoadTextTable, and only after the table's primary dictionary has
        /// been built.
        /// </summary>
        public TextTable TextTable { get; private set; }

        public EncounterTable EncounterTable {
            get { return _encounterTable; }
        }

        public TitanTable TitanTable {
            get { return _titanTable; }
        }

        bool _TryLoadTextTable (string tablePath) {
            TextTable textTable;
            if (!_TryLoadTable (tablePath, out textTable)) {
                return true;
            }

            // Indexes the table before TextTable or StringHelper can reach it.
            textTable.MakePrimaryDict ();

            TextTable = textTable;

            // Registers the same table instance with StringHelper.
            StringHelper.SetTextFindable (textTable);

            return true;
        }


        /// <summary>
        /// Reads the table file as text through the archive resource manager, passing the
        /// configured built-in table directory, and deserializes it into T with the JSON object
        /// mapper. A file that can't be read and a null deserialization result both return false
        /// with outTable set to null.
        /// </summary>
        bool _TryLoadTable<T> (string tablePath, out T outTable) where T : class {
            var appConfig = StaticSingleton<AppConfig>.Instance;

            string jsonString;

            if (!BehaviourSingleton<ArchiveResourceManager>.Instance.TryLoadText (tablePath, out jsonString, appConfig.BuiltinTableBaseDir)) {
                outTable = null;
                return false;
            }

            outTable = ObjectMapper.JsonObjectMapper.Deserialize<T> (jsonString);
            if (outTable == null) {
                outTable = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds a preparation step to _TryLoadTable: a table that deserializes but whose TryPrepare
        /// returns false is thrown away, so a caller gets either a prepared table or null.
        /// </summary>
        bool _TryLoadBaseTable<T> (string tablePath, out T outTable) where T : BaseTable {
            if (!_TryLoadTable (tablePath, out outTable)) {
                outTable = null;
                return false;
            }

            if (!outTable.TryPrepare ()) {
                outTable = null;
                return false;
            }

            return true;
        }


    }

}
