using System.Collections.Generic;
using Telreto.ObjectMapper;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// One enemy wave of a stage, mapped from an entry of "waves_list": it starts when the camera
    /// passes TriggerPosition and brings the enemies assigned to it.
    /// </summary>
    [Mappable]
    public class WaveModel
    {
        [MappingField("wave_name", MappingFieldOption.Required)]
        private string _waveName = string.Empty;
        [MappingField("trigger_pos", MappingFieldOption.Required)]
        private float _triggerPosition = 0.0f;
        [MappingField("enemy_assign_list", MappingFieldOption.Required)]
        private List<EnemyInfo> _enemyAssignList = new List<EnemyInfo>();

        public WaveModel()
        {
        }

        public string WaveName
        {
            get { return _waveName; }
        }

        /// <summary>
        /// World X the camera's trigger check position must pass for the wave to start.
        /// </summary>
        public float TriggerPosition
        {
            get { return _triggerPosition; }
        }

        public List<EnemyInfo> EnemyAssignList
        {
            get { return _enemyAssignList; }
        }

        /// <summary>
        /// Turns each enemy's hex coordinate into its start position; call it before reading the
        /// positions.
        /// </summary>
        public void Prepare()
        {
            foreach (var enemyInfo in _enemyAssignList)
            {
                enemyInfo.Prepare();
            }
        }
    }

    /// <summary>
    /// One enemy placed in a wave: the stage's enemy slot it is built from and the cell it starts
    /// on. ObjectID is filled in when the stage builds the enemy. Not the same as
    /// BattleProto.EnemyInfo, which describes a slot of the battle table.
    /// </summary>
    [Mappable]
    public class EnemyInfo
    {
        [MappingField("enemy_slot", MappingFieldOption.Required)]
        private string _enemySlot = string.Empty;
        [MappingField("coord", MappingFieldOption.Required)]
        private HexCoord2 _coord = HexCoord2.ZERO;
        /// <summary>
        /// Enemies face left, toward the player's side, unless the data says otherwise.
        /// </summary>
        [MappingField("init_dir", MappingFieldOption.Optional)]
        private Vector3 _direction = Vector3.left;

        public EnemyInfo()
        {
        }

        public string EnemySlot
        {
            get { return _enemySlot; }
        }

        /// <summary>
        /// World position of the start cell, set by Prepare.
        /// </summary>
        public Vector3 Position { get; private set; }

        public Vector3 Direction
        {
            get { return _direction; }
        }

        public string ObjectID { get; set; } = string.Empty;

        public void Prepare()
        {
            Position = _coord.ExtractPosition3();
        }
    }
}
