/*
 * Holds how one character looks and sounds: its icon, Spine skeleton and trail files, animation
 * prefix, flip flag, sounds, foot position, body scale and HP bar offset. Call TryPrepare after
 * mapping. It builds every animation name from the mapped prefix, and the animation name
 * properties stay null until then. Names come from three schemes. The first appends the sub-name
 * to the whole prefix. The common and state schemes take only the prefix's first
 * underscore-separated part. File paths are resolved through the app config on each read.
 */
using Telreto.ObjectMapper;
using UnityEngine;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Framework.Protos
{
    [Mappable]
    public class CharExteriorProto
    {
        public CharExteriorProto() { }

        [MappingField("char_id", MappingFieldOption.Optional)]
        public string CharacterID = string.Empty;
        [MappingField("icon_file_name", MappingFieldOption.Optional)]
        private string _iconFileName = string.Empty;
		[MappingField("spine_trail_height", MappingFieldOption.Optional)]
		private float _spineTrailHeight = 1.75f;
		[MappingField("spine_trail_bone_name", MappingFieldOption.Optional)]
		private string _spineTrailBoneName = "handR_in";
        [MappingField("spine_trail_file_name", MappingFieldOption.Optional)]
        private string _spineTrailFileName = string.Empty;

        [MappingField("spine_file_name", MappingFieldOption.Optional)]
        private string _spineFileName = string.Empty;
		[MappingField("spine_ani_prefix", MappingFieldOption.Optional)]
		private string _spineAniPrefix = string.Empty;
		[MappingField("is_dir_flip", MappingFieldOption.Optional)]
		public bool IsDirectionFlip = false;			// 방향이 뒤집혔는가?
		[MappingField("sound_voice", MappingFieldOption.Optional)]
		private string _soundVoice = string.Empty;
		[MappingField("sound_die", MappingFieldOption.Optional)]
		private string _soundDie = string.Empty;

        /// <summary>
        /// Has no mapping attribute, so it always starts at 2 and can only be changed in code.
        /// </summary>
        public float SpineAniTimeScale = 2f;
		[MappingField("foot_pos", MappingFieldOption.Optional)]
		private Vector3 _footPos = Vector3.zero;
		[MappingField("body_scale", MappingFieldOption.Optional)]
		private Vector3 _bodyScale = Vector3.one;
        /// <summary>
        /// Defaults to no offset when the data gives none.
        /// </summary>
        [MappingField("hp_bar_offset", MappingFieldOption.Optional)]
        public Vector2 HpBarOffset = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// Fills every animation name property and always returns true.
        /// </summary>
        public bool TryPrepare()
        {
            _PrepareAnimationNames();
            return true;
        }

		public Vector3 FootPosition { get { return _footPos; } }
		public Vector3 BodyScale { get { return _bodyScale; } }

        // 스파인 애니정보
        public string HitAnimationName { get; private set; }
        public string WaitingAnimationName { get; private set; }
        public string MovingAnimationName { get; private set; }
        public string PrepareAnimationName { get; private set; }
        public string WalkingAnimationName { get; private set; }

        public string DyingAnimationName { get; private set; }
        public string WinningAnimationName { get; private set; }

        public string StunnedAnimationName { get; private set; }
        public string CrippledAnimationName { get; private set; }
        public string FixedAnimationName { get; private set; }
        public string GuardAnimationName { get; private set; }
        public string DeadAnimationName { get; private set; }

        public float SpineTrailHeight { get { return _spineTrailHeight; } }
        public string SpineTrailBoneName { get { return _spineTrailBoneName; } }
        /// <summary>
        /// The path is rebuilt from the app config and the file name on each access. No result is
        /// stored.
        /// </summary>
        public string SpineTrailFilePath
        {
            get { return AppConfig.Instance.GetTrailPath(_spineTrailFileName); }
        }

        public string SpineFilePath
        {
            get { return AppConfig.Instance.GetSpinePath(_spineFileName); }
        }

        public string IconFilePath
        {
            get { return AppConfig.Instance.GetCharIconPath(_iconFileName); }
        }

        public string SoundVoice { get { return _soundVoice; } }
        public string SoundDie { get { return _soundDie; } }

        /// <summary>
        /// Waiting, moving and winning names use the character's full prefix. The rest use the
        /// shared state or common names built from the prefix's first part.
        /// </summary>
        private void _PrepareAnimationNames()
        {
            WaitingAnimationName = GetSpineAnimationName("waiting_1");
            MovingAnimationName = GetSpineAnimationName("moving_1");
            WinningAnimationName = GetSpineAnimationName("clearing_1");
            DyingAnimationName = GetStateAnimationName("dying_1");

            StunnedAnimationName = GetStateAnimationName("stunned_1");
            CrippledAnimationName = GetStateAnimationName("crippled_1");
            FixedAnimationName = GetStateAnimationName("fixed_1");
            GuardAnimationName = GetStateAnimationName("guard_1");
            DeadAnimationName = GetStateAnimationName("dead_1");
            HitAnimationName = GetStateAnimationName("hit_1");
            PrepareAnimationName = GetCommonAnimationName("prepare_1");
            // Uses the same "moving_1" sub-name as MovingAnimationName but the common scheme. With
            // prefix "orc_a_", Moving is "orc_a_moving_1" and Walking is "orc_common_moving_1".
            WalkingAnimationName = GetCommonAnimationName("moving_1");
        }

        /// <summary>
        /// Plain concatenation. For example, prefix "orc_a_" and "waiting_1" give
        /// "orc_a_waiting_1".
        /// </summary>
        public string GetSpineAnimationName(string aniSubName)
        {
            return _spineAniPrefix + aniSubName;
        }

        public string GetCommonAnimationName(string aniSubName)
        {
            // Keeps only the text before the first underscore. For example, "orc_a_" splits to
            // "orc", so "prepare_1" becomes "orc_common_prepare_1".
            var part = _spineAniPrefix.Split('_');
            var newAniName = part[0] + "_common_" + aniSubName;
            return newAniName;
        }

        public string GetStateAnimationName(string aniSubName)
        {
            // Same split as the common scheme. For example, "orc_a_" with "hit_1" gives
            // "orc_state_hit_1".
            var part = _spineAniPrefix.Split('_');
            var newAniName = part[0] + "_state_" + aniSubName;
            return newAniName;
        }

        public string RacePrefix
        {
            get
            {
                // The first underscore-separated part, the same one the common and state names
                // start with. With an empty prefix it is an empty string.
                var part = _spineAniPrefix.Split('_');
                return part[0];
            }
        }
    }
}
